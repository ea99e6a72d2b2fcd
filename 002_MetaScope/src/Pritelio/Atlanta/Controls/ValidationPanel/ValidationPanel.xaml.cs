/*
 * Shows a validation message in a WPF panel, either as plain text in Message or as prebuilt
 * inlines in FormattedMessage. Setting FormattedMessage replaces the inner text block's inlines,
 * and setting either property re-runs the coercion of PanelHasContent, which is derived from both.
 * Severity defaults to Error and has no change callback.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Pritelio.Atlanta.Extensions;

namespace Pritelio.Atlanta.Controls.ValidationPanel
{
    public partial class ValidationPanel : UserControl
    {
        public ValidationPanel()
        {
            InitializeComponent();
        }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string), typeof(ValidationPanel),
                                        new UIPropertyMetadata(MessageChanged));

        public IEnumerable<Inline> FormattedMessage
        {
            get { return (IEnumerable<Inline>)GetValue(FormattedMessageProperty); }
            set { SetValue(FormattedMessageProperty, value); }
        }
        public static readonly DependencyProperty FormattedMessageProperty =
            DependencyProperty.Register("FormattedMessage", typeof(IEnumerable<Inline>), typeof(ValidationPanel),
            new PropertyMetadata(FormattedMessageChanged)
               );

        /// <summary>
        /// Rebuilds the text block from the new inline sequence; clearing first makes a second
        /// assignment replace rather than append, and a null value leaves the block empty.
        /// </summary>
        static void FormattedMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var owner = d as ValidationPanel;
            if (owner == null)
                return;
            owner.textBlock.Inlines.Clear();
            var inlines = e.NewValue as IEnumerable<Inline>;
            if (inlines != null)
                foreach (var inline in inlines)
                    owner.textBlock.Inlines.Add(inline);

            // Coerced after the inlines change so PanelHasContent follows the new value.
            owner.CoerceValue(PanelHasContentProperty);
        }

        static void MessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Plain text is not copied into the text block here; the change only recomputes
            // PanelHasContent.
            d.CoerceValue(PanelHasContentProperty);
        }

        /// <summary>
        /// Ignores baseValue: the result is true when Message is non-empty or FormattedMessage has
        /// content, so Message "Required" gives true whatever FormattedMessage holds.
        /// </summary>
        static object CoercePanelHasContentValue(DependencyObject dependencyObject, object baseValue)
        {
            var owner = dependencyObject as ValidationPanel;
            if (owner == null)
                return false;
            return !string.IsNullOrEmpty(owner.Message)
                || !owner.FormattedMessage.IsNullOrEmpty();
        }

        /// <summary>
        /// Defaults to false and has no change callback; its value comes from coercion run by the
        /// two message callbacks.
        /// </summary>
        public static readonly DependencyProperty PanelHasContentProperty =
            DependencyProperty.Register("PanelHasContent", typeof(bool), typeof(ValidationPanel),
                                        new PropertyMetadata(false, null, CoercePanelHasContentValue));

        /// <summary>
        /// Any value set through this private wrapper is replaced by the coercion result.
        /// </summary>
        bool PanelHasContent
        {
            get { return (bool)GetValue(PanelHasContentProperty); }
            set { SetValue(PanelHasContentProperty, value); }
        }

        public Severity Severity
        {
            get { return (Severity)GetValue(SeverityProperty); }
            set { SetValue(SeverityProperty, value); }
        }
        public static readonly DependencyProperty SeverityProperty =
            DependencyProperty.Register("Severity", typeof(Severity), typeof(ValidationPanel),
            new PropertyMetadata(Severity.Error));
    }

    public enum Severity
    {
        Error,
        Warning,
        Information
    }
}
