/*
 * Host example: a window that stands in for the metabolomics host. It creates the MetaScope
 * plug-in, shows its view, hands it the adducts and a few measured compounds, and writes the
 * results that the plug-in hands back.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MetaScope;
using Pritelio.Metabolomics.Search;

namespace MetaScopeHostExample
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            var plugin = new MetaScopePlugin();
            var results = new TextBox { IsReadOnly = true, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            var panel = new DockPanel();
            DockPanel.SetDock(plugin.View, Dock.Top);
            panel.Children.Add(plugin.View);
            panel.Children.Add(results);
            var window = new Window { Title = "MetaScope host example", Width = 640, Height = 400, Content = panel };

            var search = plugin.ViewModel;
            search.Parent = window;
            search.PossibleAdducts = new[] { new SearchAdduct("M+H", 1, 1.007276), new SearchAdduct("M+Na", 1, 22.989218) };
            // Glucose (C6H12O6) as [M+H]+ and [M+Na]+ at 2.5 minutes; caffeine (C8H10N4O2) as [M+H]+ at 4 minutes.
            search.SearchableCompounds = new[]
            {
                new SearchableAdductedCompound(TimeSpan.FromMinutes(2.5), new SearchableFeature(1, 181.070665), new SearchableFeature(1, 203.052607)),
                new SearchableAdductedCompound(TimeSpan.FromMinutes(4), new SearchableFeature(1, 195.087652))
            };
            search.AdductAggregator = matches => new AggregatedMatches(matches.Max(m => m.FragmentationScore));
            search.SearchResultsImported = found => results.Text = string.Join(Environment.NewLine, found.Select(r =>
                string.Format("{0} {1}: {2:0.00} ppm, score {3:0.0}", r.Compound.CompoundId, r.Compound.Description, r.MassErrorPpm, r.Score)));
            search.ShowExceptionFeedbackMessageBox = (e, message, caption, buttons, icon, defaultButton) =>
                System.Windows.Forms.MessageBox.Show(message, caption, buttons, icon, defaultButton);

            new Application().Run(window);
        }
    }
}
