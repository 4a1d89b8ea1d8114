using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace PELRETEC.Controls
{
    /// <summary>
    /// A store app in the Apps list: its logo and display name. Tag holds the display name, the
    /// key the list sorts by.
    /// </summary>
    public class AppxItem : ListBoxItem
    {
        public string ShortName { get; }
        public string FullName { get; }

        public AppxItem(string logo, string shortName, string fullName, string displayName)
        {
            ShortName = shortName;
            FullName = fullName;
            Tag = displayName;

            var image = new Image { Width = 32, Height = 32, Margin = new Thickness(0, 0, 10, 0) };
            if (logo != null && File.Exists(logo))
            {
                // Loaded at once, so the file is not held open while the package is removed.
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.UriSource = new Uri(logo);
                bitmap.EndInit();
                image.Source = bitmap;
            }

            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(image);
            panel.Children.Add(new TextBlock { Text = displayName, VerticalAlignment = VerticalAlignment.Center });
            Content = panel;
        }
    }
}
