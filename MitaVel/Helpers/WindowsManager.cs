/*
 * Keeps a static list that holds at most one window for each type requested through GetWindow,
 * which returns the tracked instance or creates and registers a new one. The Closed handler drops
 * a window from the list when it closes, and CloseAll shuts every tracked window down at exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace MitaVel.Helpers
{
    class WindowsManager
    {
        internal static bool IsProcessClosing { get; private set; }

        private static readonly IList<Window> windows;

        static WindowsManager()
        {
            windows = new List<Window>();
        }

        internal static void CloseAll()
        {
            IsProcessClosing = true;
            foreach (Window window in windows)
            {
                // Detaching the handler first stops OnWindowClose from removing entries while this
                // loop is still enumerating the list.
                window.Closed -= OnWindowClose;
                window.Close();
            }
            windows.Clear();
        }

        internal static T GetWindow<T>() where T : class
        {
            T? window = windows.OfType<T>().FirstOrDefault();

            if (window is null)
            {
                window = Activator.CreateInstance(typeof(T)) as T;

                if (window is Window wnd)
                {
                    wnd.Closed += OnWindowClose;
                    windows.Add(wnd);
                }
            }
            return window;
        }

        internal static bool IsClosed()
        {
            return windows.Count == 0;
        }


        private static void OnWindowClose(object sender, EventArgs e)
        {
            if (sender is Window window)
            {
                window.Closed -= OnWindowClose;
                windows.Remove(window);
            }
        }
    }
}
