/*
 * The search's progress window: the shared everlasting progress window with MetaScope's icon.
 */
using Extensions.SharedComponents;
using Extensions.SharedFiles;

namespace MetaScope
{
    internal class ProgressView : EverlastingProgressView
    {
        public ProgressView(MetabolomicsProgressViewModel viewModel) : base(viewModel)
        {
            Icon = Properties.Resources.progress_icon.ToImageSource();
        }
    }
}
