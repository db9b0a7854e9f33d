/*
 * Builds the whole shell from a MelrerexAppDefinition. The constructor opens a data store in the
 * user's roaming AppData and creates one sidebar button per module. It docks the sidebar, footer,
 * header and scrolling content, then shows the first module. Each button calls ShowModule, which
 * marks the active button, fills the header, clears the content panel and refills it. The module
 * either builds its own view through CustomViewBuilder or gets a read-only grid of its table.
 * Custom views call back into Log, SetStatusText, GetTable, Save and AddStyledButton, so they
 * share this window's store and footer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace MelrerexAppFramework
{
    // The window shell every module plugs into: sidebar, module header and content, status line and log.
    public class DetailedMelrerexWindow : Window
    {
        private static readonly Brush DarkBrush = new SolidColorBrush(Color.FromRgb(11, 15, 25));
        private static readonly Brush SidebarBrush = new SolidColorBrush(Color.FromRgb(17, 24, 39));
        private static readonly Brush MutedBrush = new SolidColorBrush(Color.FromRgb(148, 163, 184));

        /// <summary>
        /// One store per window, created in the constructor; GetTable and Save only forward to it.
        /// </summary>
        private readonly MelrerexDataStore _store;
        private readonly Brush _accent;
        /// <summary>
        /// Keyed by the module definition object itself, so ShowModule can find and highlight the
        /// button of the module it was given.
        /// </summary>
        private readonly Dictionary<MelrerexModuleDefinition, Button> _moduleButtons = new Dictionary<MelrerexModuleDefinition, Button>();
        /// <summary>
        /// The one panel every module draws into; it is emptied on each switch and is the panel
        /// passed to CustomViewBuilder.
        /// </summary>
        private readonly StackPanel _content = new StackPanel { Margin = new Thickness(24, 0, 24, 16) };
        private readonly TextBlock _moduleTitle = new TextBlock { FontSize = 24, FontWeight = FontWeights.Bold, Foreground = Brushes.White };
        private readonly TextBlock _moduleSubtitle = new TextBlock { Foreground = MutedBrush, TextWrapping = TextWrapping.Wrap };
        private readonly TextBlock _moduleHint = new TextBlock { Foreground = MutedBrush, FontStyle = FontStyles.Italic, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 16) };
        private readonly TextBlock _status = new TextBlock { Foreground = Brushes.White, Margin = new Thickness(0, 0, 0, 6) };
        /// <summary>
        /// Read-only running log filled by Log; the fixed height keeps the footer from growing as
        /// lines pile up.
        /// </summary>
        private readonly TextBox _log = new TextBox
        {
            IsReadOnly = true,
            Height = 110,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Background = new SolidColorBrush(Color.FromRgb(10, 15, 30)),
            Foreground = MutedBrush,
            FontFamily = new FontFamily("Consolas")
        };

        public DetailedMelrerexWindow(MelrerexAppDefinition definition)
        {
            // For example, AppName "App" and DataFileName "data.json" give
            // %AppData%\Melrerex\App\data.json; the folder is only created later, by Save.
            string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Melrerex", definition.AppName, definition.DataFileName);
            // Only modules with Fields get a table, keyed by module Key; two such modules with the
            // same Key make ToDictionary throw.
            _store = new MelrerexDataStore(dataPath, definition.Modules.Where(m => m.Fields != null).ToDictionary(m => m.Key, m => m.Fields!.Select(f => f.Key)));
            // AccentColor must be a colour string WPF can parse, such as "#EC4899"; otherwise the
            // constructor throws before any UI is built.
            _accent = new SolidColorBrush((Color)ColorConverter.ConvertFromString(definition.AccentColor));

            Title = $"{definition.AppName} {definition.AppVersion} – {definition.Title}";
            Width = 1200;
            Height = 820;
            Background = DarkBrush;

            var sidebar = new StackPanel { Margin = new Thickness(16) };
            sidebar.Children.Add(new TextBlock { Text = definition.Brand, Foreground = _accent, FontWeight = FontWeights.Bold });
            sidebar.Children.Add(new TextBlock { Text = definition.Title, Foreground = Brushes.White, FontSize = 16, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0) });
            sidebar.Children.Add(new TextBlock { Text = definition.Subtitle, Foreground = MutedBrush, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 20) });
            foreach (var module in definition.Modules)
            {
                var button = new Button
                {
                    Content = module.Title,
                    Height = 38,
                    Margin = new Thickness(0, 0, 0, 6),
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    Padding = new Thickness(12, 0, 12, 0),
                    Foreground = Brushes.White,
                    BorderThickness = new Thickness(0)
                };
                // The foreach variable is fresh on each pass, so every button's handler shows its
                // own module.
                button.Click += (s, e) => ShowModule(module);
                _moduleButtons[module] = button;
                sidebar.Children.Add(button);
            }
            // Docked first, so the sidebar takes the full window height and the footer and header
            // only span the area to its right.
            var sidebarBorder = new Border { Width = 240, Background = SidebarBrush, Child = sidebar };
            DockPanel.SetDock(sidebarBorder, Dock.Left);

            var footer = new StackPanel { Margin = new Thickness(24, 8, 24, 16) };
            footer.Children.Add(_status);
            footer.Children.Add(_log);
            DockPanel.SetDock(footer, Dock.Bottom);

            var header = new StackPanel { Margin = new Thickness(24, 20, 24, 0) };
            header.Children.Add(_moduleTitle);
            header.Children.Add(_moduleSubtitle);
            header.Children.Add(_moduleHint);
            DockPanel.SetDock(header, Dock.Top);

            var root = new DockPanel();
            root.Children.Add(sidebarBorder);
            root.Children.Add(footer);
            root.Children.Add(header);
            // Added last, so the DockPanel gives the scroll viewer all the space the docked parts
            // leave.
            root.Children.Add(new ScrollViewer { Content = _content, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            Content = root;

            // With no modules the content area and header stay empty until a module is shown.
            if (definition.Modules.Count > 0)
            {
                ShowModule(definition.Modules[0]);
            }
        }

        private void ShowModule(MelrerexModuleDefinition module)
        {
            foreach (var (other, button) in _moduleButtons)
            {
                // Compares by reference, so only the button created for this exact definition
                // object gets the accent colour.
                button.Background = other == module ? _accent : Brushes.Transparent;
            }
            _moduleTitle.Text = module.Title;
            _moduleSubtitle.Text = module.Subtitle;
            _moduleHint.Text = module.WorkflowHint;

            // Clearing first keeps the previous module's view from staying stacked above the new
            // one.
            _content.Children.Clear();
            // A custom view wins over Fields; a module with neither shows only its header text.
            if (module.CustomViewBuilder != null)
            {
                module.CustomViewBuilder(_content, this);
            }
            else if (module.Fields != null)
            {
                ShowRows(module);
            }
        }

        /// <summary>
        /// Shows a count line above a read-only grid of the module's table.
        /// </summary>
        private void ShowRows(MelrerexModuleDefinition module)
        {
            var table = GetTable(module.Key);
            // The count is computed once, so rows added while the module is open are not counted
            // until it is shown again.
            _content.Children.Add(new TextBlock
            {
                Text = $"{module.MetricLabel}: {table.Rows.Count}",
                Foreground = Brushes.White,
                FontSize = 16,
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 0, 0, 10)
            });

            var headerStyle = new Style(typeof(DataGridColumnHeader));
            headerStyle.Setters.Add(new Setter(Control.BackgroundProperty, SidebarBrush));
            headerStyle.Setters.Add(new Setter(Control.ForegroundProperty, Brushes.White));
            headerStyle.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(6)));
            // Binding to DefaultView makes rows added to the table later appear in the grid
            // without rebuilding it.
            var grid = new DataGrid
            {
                IsReadOnly = true,
                AutoGenerateColumns = false,
                ItemsSource = table.DefaultView,
                Background = SidebarBrush,
                RowBackground = SidebarBrush,
                Foreground = Brushes.White,
                ColumnHeaderStyle = headerStyle,
                HeadersVisibility = DataGridHeadersVisibility.Column,
                MaxHeight = 480
            };
            // ShowModule only calls this method when Fields is not null.
            foreach (var field in module.Fields!)
            {
                grid.Columns.Add(new DataGridTextColumn { Header = field.Label, Binding = new Binding(field.Key) });
            }
            // Of the three bookkeeping columns only _created is shown, under the heading "Tarih";
            // _id and _updated stay hidden.
            grid.Columns.Add(new DataGridTextColumn { Header = "Tarih", Binding = new Binding("_created") });
            _content.Children.Add(grid);
        }

        public void Log(string message)
        {
            // Uses local time, for example "[14:05:09] message", with one entry per line.
            _log.AppendText($"[{DateTime.Now:HH:mm:ss}] {message}{Environment.NewLine}");
            _log.ScrollToEnd();
        }

        public void SetStatusText(string text) => _status.Text = text;

        public DataTable GetTable(string key) => _store.GetTable(key);

        /// <summary>
        /// Writes every module's table, not just the one on screen.
        /// </summary>
        public void Save() => _store.Save();

        /// <summary>
        /// Appends an accent-coloured button to the caller's panel, so custom views match the
        /// shell's style.
        /// </summary>
        public void AddStyledButton(Panel panel, string text, RoutedEventHandler onClick)
        {
            var button = new Button
            {
                Content = text,
                Height = 40,
                Margin = new Thickness(0, 4, 0, 16),
                Background = _accent,
                Foreground = Brushes.White,
                BorderThickness = new Thickness(0),
                FontWeight = FontWeights.SemiBold
            };
            button.Click += onClick;
            panel.Children.Add(button);
        }
    }
}
