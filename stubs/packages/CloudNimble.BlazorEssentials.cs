// Stand-in for the CloudNimble.BlazorEssentials package (not served here): the view model and
// app-state bases and the nav item that the client uses.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Components;

namespace CloudNimble.BlazorEssentials
{
    /// <summary>Holds the action that re-renders the component bound to a view model or app state.</summary>
    public class StateHasChangedConfig
    {
        public Action Action { get; set; } = () => { };
    }

    public abstract class ObservableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public StateHasChangedConfig StateHasChanged { get; } = new StateHasChangedConfig();

        protected void Set<T>(Expression<Func<T>> property, ref T field, T value) => Set(ref field, value, ((MemberExpression)property.Body).Member.Name);

        protected void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            RaisePropertyChanged(propertyName);
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> property) => RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);

        protected void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public class NavigationItemParameters
    {
        public string Department { get; set; }
    }

    public class NavigationItem
    {
        public string Text { get; set; }

        public string Url { get; set; }

        public string PageTitle { get; set; }

        public NavigationItemParameters Parameters { get; set; }
    }

    public class AppStateBase : ObservableBase
    {
        private NavigationItem currentNavItem;

        public NavigationManager NavigationManager { get; }

        public List<NavigationItem> NavItems { get; } = new List<NavigationItem>();

        public NavigationItem CurrentNavItem
        {
            get => currentNavItem;
            set => Set(ref currentNavItem, value);
        }

        public AppStateBase(NavigationManager navigationManager)
        {
            NavigationManager = navigationManager;
        }

        /// <summary>Picks the nav item whose Url is the current address, or none.</summary>
        public void SetCurrentNavItem()
        {
            var path = "/" + NavigationManager.ToBaseRelativePath(NavigationManager.Uri).Split('?', '#')[0];
            CurrentNavItem = NavItems.FirstOrDefault(c => c.Url == path);
        }
    }

    public class ViewModelBase<TConfiguration, TAppState> : ObservableBase, IDisposable where TAppState : AppStateBase
    {
        public TAppState AppState { get; }

        /// <summary>
        /// This stub keeps only appState and drops navigationManager, httpClientFactory and
        /// configuration. The package's ViewModelBase keeps them as properties for derived view
        /// models.
        /// </summary>
        public ViewModelBase(NavigationManager navigationManager, IHttpClientFactory httpClientFactory, TConfiguration configuration, TAppState appState)
        {
            AppState = appState;
        }

        public void Dispose()
        {
            StateHasChanged.Action = () => { };
        }
    }
}
