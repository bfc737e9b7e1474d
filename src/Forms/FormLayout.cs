namespace Jaldetia.Configurator.Forms
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Placing named controls on a code-built form, and raising a view event from it.
    /// </summary>
    internal static class FormLayout
    {
        public static void Place(Control parent, Control control, string name, int x, int y, int width, string text = null)
        {
            control.Name = name;
            if (text != null)
            {
                control.Text = text;
            }
            control.SetBounds(x, y, width, control is Button ? 28 : 22);
            parent.Controls.Add(control);
        }

        public static void Raise(object sender, EventHandler handler)
        {
            if (handler != null)
            {
                handler(sender, EventArgs.Empty);
            }
        }
    }
}
