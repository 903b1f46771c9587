// Stand-in for Prism's regions (Prism is not served): a ContentControl named as a region in XAML
// (RegionManager.RegionName) shows the region's active view; view types registered with a region are
// created through the container on the first navigation to their type name and kept in the region; a
// navigation tells the view and its DataContext (INavigationAware) that they were navigated to.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;

namespace Prism.Regions
{
    public interface IRegion
    {
        IEnumerable<object> Views { get; }

        IEnumerable<object> ActiveViews { get; }
    }

    public class NavigationContext
    {
    }

    /// <summary>
    /// A view, or the DataContext of a view, told each time a navigation activates the view.
    /// </summary>
    public interface INavigationAware
    {
        void OnNavigatedTo(NavigationContext navigationContext);
    }

    public interface IRegionCollection
    {
        IRegion this[string regionName] { get; }
    }

    public interface IRegionManager
    {
        IRegionCollection Regions { get; }

        void RegisterViewWithRegion(string regionName, Type viewType);

        void RequestNavigate(string regionName, Uri source);
    }

    public class RegionManager : IRegionManager, IRegionCollection
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        // Region hosts by name, as the XAML declares them; a region is made over its host on first use.
        private static readonly Dictionary<string, ContentControl> Hosts = new Dictionary<string, ContentControl>();

        private readonly IContainerProvider container;
        private readonly Dictionary<string, Region> regions = new Dictionary<string, Region>();
        private readonly Dictionary<string, List<Type>> registeredViews = new Dictionary<string, List<Type>>();

        public RegionManager(IContainerProvider container)
        {
            this.container = container ?? throw new ArgumentNullException(nameof(container));
        }

        public IRegionCollection Regions => this;

        /// <summary>
        /// Throws <see cref="KeyNotFoundException"/> when no control is declared as this region.
        /// </summary>
        public IRegion this[string regionName] => this.GetRegion(regionName);

        public static string GetRegionName(DependencyObject regionTarget) => (string)regionTarget.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject regionTarget, string regionName) => regionTarget.SetValue(RegionNameProperty, regionName);

        public void RegisterViewWithRegion(string regionName, Type viewType)
        {
            if (!this.registeredViews.TryGetValue(regionName, out var viewTypes))
            {
                viewTypes = new List<Type>();
                this.registeredViews.Add(regionName, viewTypes);
            }

            if (!viewTypes.Contains(viewType))
            {
                viewTypes.Add(viewType);
            }
        }

        /// <summary>
        /// Activates the region's view whose type name is the path of <paramref name="source"/> ("/Name" or "Name"),
        /// creating it first if its type is registered with the region, and then calls OnNavigatedTo on the view and
        /// on its DataContext where they are <see cref="INavigationAware"/>; an unknown name leaves the region as it is.
        /// </summary>
        public void RequestNavigate(string regionName, Uri source)
        {
            var region = this.GetRegion(regionName);
            string viewName = source.OriginalString.TrimStart('/');
            var view = region.Views.FirstOrDefault(v => v.GetType().Name == viewName);
            if (view == null)
            {
                var viewType = this.registeredViews.TryGetValue(regionName, out var viewTypes)
                    ? viewTypes.FirstOrDefault(t => t.Name == viewName)
                    : null;
                if (viewType == null)
                {
                    return;
                }

                view = this.container.Resolve(viewType);
                region.Add(view);
            }

            region.Activate(view);

            var navigationContext = new NavigationContext();
            (view as INavigationAware)?.OnNavigatedTo(navigationContext);
            ((view as FrameworkElement)?.DataContext as INavigationAware)?.OnNavigatedTo(navigationContext);
        }

        private Region GetRegion(string regionName)
        {
            if (!this.regions.TryGetValue(regionName, out var region))
            {
                if (!Hosts.TryGetValue(regionName, out var host))
                {
                    throw new KeyNotFoundException("No region named " + regionName + " is declared.");
                }

                region = new Region(host);
                this.regions.Add(regionName, region);
            }

            return region;
        }

        private static void OnRegionNameChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is string name && target is ContentControl host)
            {
                Hosts[name] = host;
            }
        }

        private sealed class Region : IRegion
        {
            private readonly ContentControl host;
            private readonly List<object> views = new List<object>();

            public Region(ContentControl host)
            {
                this.host = host;
            }

            public IEnumerable<object> Views => this.views;

            public IEnumerable<object> ActiveViews => this.host.Content == null ? Enumerable.Empty<object>() : new[] { this.host.Content };

            public void Add(object view) => this.views.Add(view);

            public void Activate(object view) => this.host.Content = view;
        }
    }
}
