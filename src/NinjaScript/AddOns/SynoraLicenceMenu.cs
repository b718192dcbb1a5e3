using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using NinjaTrader.Core;

namespace NinjaTrader.NinjaScript.AddOns
{
    // Adds a Synora Licence entry under New in the NinjaTrader 8 Control Center.
    // The New menu is searched by control name first, then with a walk of the
    // window's trees, and a menu-report.txt in the Synora folder under the user
    // data folder explains what was seen when it still gives up.
    //
    // Everything is defensive: if the menu still cannot be found the
    // licence window opens by itself once when no licence is active, and an
    // unexpected failure here must never stop the logger.
    public static class SynoraLicenceMenu
    {
        private static MenuItem added;
        private static MenuItem parentMenu;
        private static Window ownerWindow;
        private static bool autoShown;
        private static int tries;

        public static void Attach(Window window)
        {
            try
            {
                // Once an item has been added, later windows are ignored until Detach clears it.
                if (added != null || window == null)
                    return;
                // Only the Control Center, not the Strategy Analyzer or an
                // indicator window.
                if (window.GetType().Name.IndexOf("ControlCenter", StringComparison.OrdinalIgnoreCase) < 0)
                    return;
                if (window.IsLoaded)
                    TryAdd(window);
                else
                    window.Loaded += delegate(object s, RoutedEventArgs re) { TryAdd(window); };
                // Retries are scheduled even after an immediate success. TryAdd does nothing while
                // an entry exists, but it still checks whether the licence window should open.
                RetryLater(window);
            }
            catch (Exception ex)
            {
                GallaVik.Say("could not add the Synora Licence menu: " + ex.Message);
            }
        }

        // The menu is built lazily and attachments can fire before it
        // exists, so the Control Center is retried briefly in the background
        // instead of blocking its start-up.
        private static void RetryLater(Window window)
        {
            try
            {
                // ApplicationIdle runs the attempt after the window has finished its layout and
                // input work.
                window.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)delegate
                {
                    TryAdd(window);
                    // Up to 10 attempts, 2 seconds apart. The attempt counter is shared across
                    // windows for the whole run.
                    if (added == null && ++tries < 10)
                    {
                        System.Threading.Timer t = null;
                        // A one-shot timer that disposes itself. It fires on a pool thread, and
                        // RetryLater goes back to the window's dispatcher.
                        t = new System.Threading.Timer(delegate
                        {
                            try { t.Dispose(); } catch { }
                            RetryLater(window);
                        }, null, 2000, System.Threading.Timeout.Infinite);
                    }
                    // Only on the tenth attempt, so the message appears once.
                    if (added == null && tries == 10)
                        GallaVik.Say("could not find the Control Center's New menu. The licence window will open by itself when no licence is active.");
                });
            }
            catch
            {
            }
        }

        private static void TryAdd(Window window)
        {
            try
            {
                if (added == null)
                {
                    MenuItem newMenu = FindNewMenu(window);
                    if (newMenu != null)
                    {
                        var item = new MenuItem { Header = "Synora Licence" };
                        // Match the other New entries so it does not look
                        // pasted in. Best effort only: the styling is left
                        // out if the sibling cannot be read.
                        try
                        {
                            MenuItem sibling = null;
                            // The last MenuItem child is used for styling. Separators and other
                            // non-MenuItem entries are skipped.
                            for (int i = newMenu.Items.Count - 1; i >= 0 && sibling == null; i--)
                                sibling = newMenu.Items[i] as MenuItem;
                            if (sibling != null)
                            {
                                if (sibling.Style != null) item.Style = sibling.Style;
                                item.FontSize = sibling.FontSize;
                                item.FontWeight = sibling.FontWeight;
                                item.FontFamily = sibling.FontFamily;
                                item.Foreground = sibling.Foreground;
                                item.Padding = sibling.Padding;
                            }
                        }
                        catch (Exception se) { AppendReport("style skipped: " + se.Message); }
                        item.Click += OnClick;
                        // A menu bound to an ItemsSource list takes the item in
                        // that list; items cannot be added directly to it.
                        string how;
                        try
                        {
                            var list = newMenu.ItemsSource as System.Collections.IList;
                            // When the menu has an ItemsSource, Items.Add throws. The item has to
                            // go into the source list instead.
                            if (newMenu.ItemsSource != null && list != null)
                            {
                                list.Add(item);
                                how = "added to ItemsSource list";
                            }
                            else if (newMenu.ItemsSource != null)
                                how = "FAILED: menu uses a read-only ItemsSource (" + newMenu.ItemsSource.GetType().Name + ")";
                            else
                            {
                                newMenu.Items.Add(item);
                                how = "added to Items";
                            }
                        }
                        catch (Exception addEx)
                        {
                            how = "FAILED: " + addEx.GetType().Name + ": " + addEx.Message;
                        }
                        // Nothing is recorded on failure, so the next retry tries again.
                        if (how.StartsWith("FAILED"))
                        {
                            AppendReport("Add result: " + how);
                            return;
                        }
                        added = item;
                        parentMenu = newMenu;
                        ownerWindow = window;
                        // Re-add the entry when the submenu opens in case the
                        // menu was rebuilt and dropped it.
                        newMenu.SubmenuOpened += delegate
                        {
                            try
                            {
                                if (added != null && !parentMenu.Items.Contains(added))
                                {
                                    var source = parentMenu.ItemsSource as System.Collections.IList;
                                    if (source != null) source.Add(added); else parentMenu.Items.Add(added);
                                }
                            }
                            catch { }
                        };
                        GallaVik.Say("added New > Synora Licence to the Control Center.");
                    }
                }
                // Runs whether or not the menu was found. The window opens automatically at most
                // once per run and only when unlicensed.
                if (!autoShown && !SynoraLicensing.IsLicensed && window.IsLoaded)
                {
                    autoShown = true;
                    ownerWindow = ownerWindow ?? window;
                    OpenWindow();
                }
            }
            catch (Exception ex)
            {
                AppendReport("TryAdd error: " + ex.GetType().Name + ": " + ex.Message);
                GallaVik.Say("menu: " + ex.Message);
            }
        }

        // Locates New by the names "newMenuItem" and "ControlCenterMenuItemNew",
        // then in a walk of the window by name, by holding "NinjaScript Editor"
        // and by the header "New". A report is written on the last attempts
        // when nothing matches.
        private static MenuItem FindNewMenu(Window window)
        {
            MenuItem hit = null;
            try { hit = window.FindName("newMenuItem") as MenuItem; } catch { }
            if (hit == null)
            {
                try { hit = window.FindName("ControlCenterMenuItemNew") as MenuItem; } catch { }
            }
            // A named match must hold more than 3 items. An empty placeholder with the same name
            // falls through to the tree walk.
            if (hit != null && hit.Items.Count > 3)
                return hit;

            var all = new List<MenuItem>();
            Collect(window, all, 0);
            MenuItem pick = null;
            string how = "";
            // By name first, with the same item-count guard, so the placeholder is not picked here.
            foreach (var m in all)
            {
                if (pick != null)
                    break;
                if ((m.Name == "ControlCenterMenuItemNew" || m.Name == "newMenuItem") && m.Items.Count > 3)
                {
                    pick = m;
                    how = "by name";
                }
            }
            // NinjaTrader's New submenu is the one that holds "NinjaScript
            // Editor".
            if (pick == null)
            {
                foreach (var m in all)
                {
                    if (pick != null)
                        break;
                    // Items can be plain objects when the menu is data-bound, so their text is
                    // read with HeaderText.
                    foreach (var child in m.Items)
                        if (HeaderText(child is MenuItem ? ((MenuItem)child).Header : child) == "NinjaScript Editor")
                        {
                            pick = m;
                            how = "holds NinjaScript Editor";
                            break;
                        }
                }
            }
            // Header last, and only a genuinely populated menu.
            foreach (var m in all)
            {
                if (pick == null && HeaderText(m.Header) == "New" && m.Items.Count > 3)
                {
                    pick = m;
                    how = "header New";
                }
            }
            // The report is written from the ninth counted attempt on, so only late failures leave
            // a file.
            if (pick == null && tries >= 9)
                WriteDebug(window, all, pick, how);
            return pick;
        }

        // Walks the visual tree, and the logical tree for children that are
        // not visual children of the same node.
        private static void Collect(DependencyObject root, List<MenuItem> found, int depth)
        {
            // The depth cap guards against very deep or cyclic trees.
            if (root == null || depth > 80)
                return;
            var m = root as MenuItem;
            // The Contains check stops an item reached through both trees from being listed twice.
            if (m != null && !found.Contains(m))
                found.Add(m);
            try
            {
                if (root is System.Windows.Media.Visual || root is System.Windows.Media.Media3D.Visual3D)
                {
                    int n = System.Windows.Media.VisualTreeHelper.GetChildrenCount(root);
                    for (int i = 0; i < n; i++)
                        Collect(System.Windows.Media.VisualTreeHelper.GetChild(root, i), found, depth + 1);
                }
            }
            catch
            {
            }
            try
            {
                foreach (object o in LogicalTreeHelper.GetChildren(root))
                {
                    var d = o as DependencyObject;
                    // Logical children are followed only when the visual walk would miss them.
                    // Non-visual content, or visuals with another visual parent, are walked here,
                    // which avoids most repeat visits.
                    if (d != null && (!(d is System.Windows.Media.Visual)
                                      || System.Windows.Media.VisualTreeHelper.GetParent(d) != root))
                        Collect(d, found, depth + 1);
                }
            }
            catch
            {
            }
        }

        private static void WriteDebug(Window window, List<MenuItem> all, MenuItem pick, string how)
        {
            try
            {
                // Overwritten on each attempt, so only the latest look at the
                // menu is kept.
                var sb = new StringBuilder();
                sb.AppendLine("Synora menu report " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  (attempt " + tries + ")");
                sb.AppendLine("Window type: " + window.GetType().FullName);
                sb.AppendLine("Chosen menu: " + (pick == null ? "NONE" : "name='" + pick.Name + "' header='" + HeaderText(pick.Header) + "' subitems=" + pick.Items.Count + " found " + how));
                sb.AppendLine("Menu items found: " + all.Count);
                foreach (var m in all)
                {
                    string firstChildren = "";
                    int shown = 0;
                    foreach (var child in m.Items)
                    {
                        // Only the first four child headers are listed for each menu.
                        if (shown++ >= 4)
                            break;
                        firstChildren += HeaderText(child is MenuItem ? ((MenuItem)child).Header : child) + " | ";
                    }
                    string ht = m.Header == null ? "null" : m.Header.GetType().Name;
                    sb.AppendLine("  name='" + m.Name + "' type=" + m.GetType().Name
                        + " header='" + HeaderText(m.Header) + "' headerType=" + ht
                        + " subitems=" + m.Items.Count + "  first: " + firstChildren);
                }
                string dir = Path.Combine(Globals.UserDataDir, "Synora");
                Directory.CreateDirectory(dir);
                // This overwrites the file, which also erases lines from AppendReport until the
                // next append.
                File.WriteAllText(Path.Combine(dir, "menu-report.txt"), sb.ToString(), Encoding.UTF8);
            }
            catch
            {
            }
        }

        // A trace that survives across runs, written only when something
        // goes wrong here.
        private static void AppendReport(string line)
        {
            try
            {
                string dir = Path.Combine(Globals.UserDataDir, "Synora");
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, "menu-report.txt"),
                    DateTime.Now.ToString("HH:mm:ss") + "  " + line + "\r\n", Encoding.UTF8);
            }
            catch
            {
            }
        }

        // Headers can be strings or controls, so this reads the text of
        // anything visible.
        private static string HeaderText(object h)
        {
            if (h == null) return "";
            string s = h as string;
            // Underscores mark access keys in WPF headers, so "_New" reads as "New".
            if (s != null) return s.Replace("_", "").Trim();
            var tb = h as TextBlock;
            if (tb != null) return (tb.Text ?? "").Replace("_", "").Trim();
            var at = h as AccessText;
            if (at != null) return (at.Text ?? "").Replace("_", "").Trim();
            var cc = h as ContentControl;
            // ContentControl comes before HeaderedItemsControl, so a MenuItem header reads as its
            // Header, not its Content.
            if (cc != null) return HeaderText(cc.Content);
            var hi = h as HeaderedItemsControl;
            if (hi != null) return HeaderText(hi.Header);
            var p = h as Panel;
            if (p != null)
                foreach (UIElement u in p.Children)
                {
                    string t = HeaderText(u);
                    if (t.Length > 0) return t;
                }
            return "";
        }

        public static void Detach(Window window)
        {
            try
            {
                // Only the window that holds the entry can remove it. Closing any other window
                // leaves the entry in place.
                if (added == null || window != ownerWindow)
                    return;
                added.Click -= OnClick;
                if (parentMenu != null && parentMenu.Items.Contains(added))
                {
                    // An entry added through the ItemsSource list leaves through it; Items throws then.
                    var source = parentMenu.ItemsSource as System.Collections.IList;
                    if (source != null) source.Remove(added); else parentMenu.Items.Remove(added);
                }
                added = null;
                parentMenu = null;
                ownerWindow = null;
            }
            catch
            {
            }
        }

        private static void OnClick(object sender, RoutedEventArgs e)
        {
            OpenWindow();
        }

        public static void OpenWindow()
        {
            try
            {
                var w = new SynoraLicenceWindow();
                // The owner is set only while it is loaded. An unloaded owner would make Show
                // throw.
                if (ownerWindow != null && ownerWindow.IsLoaded)
                    w.Owner = ownerWindow;
                else
                    w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                w.Show();
                w.Activate();
            }
            catch (Exception ex)
            {
                GallaVik.Say("could not open the licence window: " + ex.Message);
            }
        }
    }
}
