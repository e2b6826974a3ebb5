// Stand-in for the WPF Toolkit's AutoCompleteBox: a text box (template part "Text") with a
// drop-down of the ItemsSource items that ItemFilter accepts for the typed text.
using System;
using System.Collections;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace System.Windows.Controls
{
    /// <summary>
    /// Typing copies the TextBox text into Text. Each change filters ItemsSource into the list and
    /// opens the popup when an item matches and the text box has keyboard focus. An item that is
    /// clicked or chosen with Enter becomes the new Text.
    /// </summary>
    public delegate bool AutoCompleteFilterPredicate<T>(string search, T item);

    public class PopulatingEventArgs : RoutedEventArgs
    {
    }

    public class AutoCompleteBox : Control
    {
        private const string TemplateXaml =
            "<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>" +
            "<Grid><TextBox x:Name='Text' />" +
            "<Popup x:Name='Popup' Placement='Bottom' StaysOpen='False'><ListBox x:Name='Selector' MaxHeight='200' /></Popup></Grid>" +
            "</ControlTemplate>";

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(AutoCompleteBox),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (box, e) => ((AutoCompleteBox)box).TextUpdated()));

        public static readonly RoutedEvent TextChangedEvent = EventManager.RegisterRoutedEvent(
            "TextChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AutoCompleteBox));

        private TextBox textBox;
        private Popup popup;
        private ListBox selector;
        private bool choosing;

        public AutoCompleteBox()
        {
            Template = (ControlTemplate)XamlReader.Parse(TemplateXaml);
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public IEnumerable ItemsSource { get; set; }

        public AutoCompleteFilterPredicate<object> ItemFilter { get; set; }

        /// <summary>
        /// This is get-only here, unlike the toolkit, where setting IsDropDownOpen opens or closes
        /// the drop-down.
        /// </summary>
        public bool IsDropDownOpen
        {
            get { return popup != null && popup.IsOpen; }
        }

        public event RoutedEventHandler TextChanged
        {
            add { AddHandler(TextChangedEvent, value); }
            remove { RemoveHandler(TextChangedEvent, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            textBox = (TextBox)GetTemplateChild("Text");
            popup = (Popup)GetTemplateChild("Popup");
            selector = (ListBox)GetTemplateChild("Selector");
            textBox.Text = Text;
            textBox.TextChanged += (sender, e) =>
            {
                if (Text != textBox.Text)
                    Text = textBox.Text;
            };
            popup.PlacementTarget = textBox;
            selector.MouseLeftButtonUp += (sender, e) => Choose();
            selector.KeyUp += (sender, e) =>
            {
                if (e.Key == Input.Key.Enter)
                    Choose();
            };
        }

        /// <summary>
        /// The body is empty here, unlike the toolkit, whose OnPopulating raises a Populating
        /// event.
        /// </summary>
        protected virtual void OnPopulating(PopulatingEventArgs e)
        {
        }

        private void TextUpdated()
        {
            if (textBox != null && textBox.Text != Text)
                textBox.Text = Text;
            RaiseEvent(new RoutedEventArgs(TextChangedEvent, this));
            if (choosing)
                return;
            OnPopulating(new PopulatingEventArgs());
            if (popup == null)
                return;
            string text = Text ?? "";
            AutoCompleteFilterPredicate<object> filter = ItemFilter ?? ((search, item) => search.Length > 0 && item.ToString().StartsWith(search, StringComparison.OrdinalIgnoreCase));
            var items = ItemsSource == null ? new object[0] : ItemsSource.Cast<object>().Where(item => filter(text, item)).ToArray();
            selector.ItemsSource = items;
            popup.IsOpen = items.Length > 0 && textBox.IsKeyboardFocusWithin;
        }

        private void Choose()
        {
            if (selector.SelectedItem == null)
                return;
            choosing = true;
            Text = selector.SelectedItem.ToString();
            choosing = false;
            popup.IsOpen = false;
            textBox.Focus();
            textBox.CaretIndex = Text.Length;
        }
    }
}
