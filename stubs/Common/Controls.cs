// Stand-in for the vendor's Common library: its buttons, busy indicator and background worker.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Common
{
    /// <summary>A button whose Click is a plain EventHandler with the button as sender; without content it
    /// shows its name.</summary>
    public class ImageButton : Button
    {
        public ImageButton()
        {
            Loaded += (sender, e) =>
            {
                if (Content == null)
                    Content = Name;
            };
        }

        public new event EventHandler Click;

        protected override void OnClick()
        {
            base.OnClick();
            if (Click != null)
                Click(this, EventArgs.Empty);
        }
    }

    /// <summary>An ImageButton with a text label.</summary>
    public class ImageButtonEx : ImageButton
    {
    }

    /// <summary>A busy indicator.</summary>
    public class MetroStyleProgressIndicator : ProgressBar
    {
        public MetroStyleProgressIndicator()
        {
            IsIndeterminate = true;
            MinHeight = 4;
        }
    }

    public class AshBackgroundWorker : BackgroundWorker
    {
    }
}
