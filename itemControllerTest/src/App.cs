/*
 * Avalonia application class whose initialization loads its companion XAML markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

using item.ControllerCore;

namespace itemControllerTest
{
    public class App : Application
    {
        public override void Initialize()
        {
            // Reads the XAML that matches this class and applies it to this instance.
            AvaloniaXamlLoader.Load(this);
        }
    }
}
