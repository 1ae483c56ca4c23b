// Stand-in for the phone's web view behind a Xamarin.Forms WebView: it loads nothing, but keeps
// the address and history and raises the events a web view renderer raises.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ElneTro.Platform
{
    /// <summary>
    /// The web view behind one WebView: a new Source raises Navigating and Navigated, GoBack returns to
    /// the last address, and "window.location.href" answers the current address.
    /// </summary>
    public sealed class WebStandIn
    {
        private readonly IWebViewController controller;
        private readonly Stack<string> back = new Stack<string>();
        private bool settingSource;

        internal WebStandIn(WebView view)
        {
            View = view;
            controller = view;
            view.PropertyChanged += OnPropertyChanged;
            controller.EvaluateJavaScriptRequested += Evaluate;
            controller.GoBackRequested += (s, e) => GoBack();
            if (view.Source != null)
            {
                LoadSource();
            }
        }

        /// <summary>
        /// The WebView this stands behind.
        /// </summary>
        public WebView View { get; }

        /// <summary>
        /// The current address (null before the first load).
        /// </summary>
        public string Url { get; private set; }

        /// <summary>
        /// Every address loaded, in order.
        /// </summary>
        public List<string> Visited { get; } = new List<string>();

        /// <summary>
        /// The person follows a link inside the page (call on the main thread).
        /// </summary>
        public void Browse(string url)
        {
            Navigate(url, WebNavigationEvent.NewPage, true);
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == WebView.SourceProperty.PropertyName && !settingSource)
            {
                LoadSource();
            }
        }

        private void LoadSource()
        {
            string url;
            if (View.Source is UrlWebViewSource urlSource)
            {
                url = urlSource.Url;
            }
            else if (View.Source is HtmlWebViewSource html)
            {
                url = html.BaseUrl ?? "about:blank";
            }
            else
            {
                return;
            }

            // The renderer loads after the property change returns, as on the phone.
            Device.BeginInvokeOnMainThread(() => Navigate(url, WebNavigationEvent.NewPage, true));
        }

        private void Navigate(string url, WebNavigationEvent kind, bool remember)
        {
            var source = new UrlWebViewSource { Url = url };
            var navigating = new WebNavigatingEventArgs(kind, source, url);
            controller.SendNavigating(navigating);
            if (navigating.Cancel)
            {
                Console.WriteLine("[Web] cancelled " + url);
                return;
            }

            if (remember && Url != null && Url != url)
            {
                back.Push(Url);
            }

            Url = url;
            Visited.Add(url);
            Console.WriteLine("[Web] " + url);

            // The renderer writes the loaded address back into Source, then reports it.
            settingSource = true;
            try
            {
                ((IElementController)View).SetValueFromRenderer(WebView.SourceProperty, source);
            }
            finally
            {
                settingSource = false;
            }

            controller.SendNavigated(new WebNavigatedEventArgs(kind, source, url, WebNavigationResult.Success));
            controller.CanGoBack = back.Count > 0;
        }

        private void GoBack()
        {
            if (back.Count > 0)
            {
                var url = back.Pop();
                Device.BeginInvokeOnMainThread(() => Navigate(url, WebNavigationEvent.Back, false));
            }
        }

        private Task<string> Evaluate(string script)
        {
            // The phone's web view answers with the JSON of the result; WebView strips the quotes.
            if (script != null && script.Contains("window.location.href") && Url != null)
            {
                return Task.FromResult("\"" + Url + "\"");
            }

            return Task.FromResult("null");
        }
    }
}
