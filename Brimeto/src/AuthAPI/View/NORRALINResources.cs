using System;
using System.Windows;

namespace Brimeto.AuthAPI.View
{
    public static class NORRALINResources
    {
        /// <summary>
        /// Merges the shared styles and brushes (View/NORRALINResources.xaml) into the given
        /// dictionary, so keys a view adds itself never clash with them.
        /// </summary>
        public static void InitialiseResources(ResourceDictionary resources)
        {
            resources.MergedDictionaries.Add(new ResourceDictionary
            {
                Source = new Uri("/Brimeto.AuthAPI;component/View/NORRALINResources.xaml", UriKind.Relative)
            });
        }
    }
}
