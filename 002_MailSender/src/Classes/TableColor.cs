/*
 * Holds a color name together with a WPF brush and a Color value, exposed as plain get/set
 * properties over three fields with no validation.
 */
using System.Windows.Media;

namespace MailSender.Classes
{
    public class TableColor
    {
        private string colorname;
        private Brush colorBrush;
        private Color color;

        /// <summary>
        /// The three values are stored as given; nothing keeps the brush and the color consistent
        /// with each other.
        /// </summary>
        public TableColor(string colorname, Brush colorBrush, Color color)
        {
            this.colorname = colorname;
            this.colorBrush = colorBrush;
            this.color = color;
        }

        public string Colorname
        {
            get
            {
                return this.colorname;
            }
            set
            {
                this.colorname = value;
            }
        }

        public Brush ColorBrush
        {
            get
            {
                return this.colorBrush;
            }
            set
            {
                this.colorBrush = value;
            }
        }

        public Color Color
        {
            get
            {
                return this.color;
            }
            set
            {
                this.color = value;
            }
        }

        /// <summary>
        /// Returns null rather than the color name, so any display that falls back to ToString gets
        /// no text from this object.
        /// </summary>
        public override string ToString()
        {
            return null;
        }
    }
}
