/*
 * Builds a desktop window for batch image work from a module definition list. Seven modules supply
 * their own views through CustomViewBuilder, and the history module is described only by fields;
 * the other views add rows to its table. Each working view collects file paths in a ListBox from a
 * drop area or file dialog, reads its options on the UI thread when its button is pressed, then
 * runs ImageMagick on a background task. Log lines, history rows and progress are sent back
 * through window.Dispatcher.Invoke, and window.Save runs once after each batch. The static
 * ConvertSettings values, changed live in the settings view, fill every output-folder box and
 * control default quality and timestamp copying.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ImageMagick;
using ImageMagick.Formats;
using Microsoft.Win32;
using MelrerexAppFramework;
using MelrerexLicenseCore;

namespace LanbeTix
{
    public class MainWindow : DetailedMelrerexWindow
    {
        /// <summary>
        /// Process-wide options shared by every view and read directly by the background loops. A
        /// change made in the settings view while a batch is running is seen by files processed
        /// after that point. The output-folder text boxes copy OutputDirectory only when their view
        /// is built, so they show the value that was current at that moment.
        /// </summary>
        public static class ConvertSettings
        {
            /// <summary>
            /// Read only by the convert handler, cast to uint as the ImageMagick quality. The
            /// compress view uses its own slider instead. The settings slider limits this to 30–100
            /// in steps of 5, starting from 90.
            /// </summary>
            public static int DefaultQuality { get; set; } = 90;
            /// <summary>
            /// An empty or whitespace value means no global folder. GetTargetOutputFolder then
            /// falls back to each source file's own directory.
            /// </summary>
            public static string OutputDirectory { get; set; } = "";
            /// <summary>
            /// When true, each handler copies the source file's creation and last-write times onto
            /// the output right after writing it, so the output sorts by date like its source.
            /// </summary>
            public static bool PreserveDate { get; set; } = true;
        }

        public MainWindow() : base(BuildDefinition())
        {
            // Runs when the window is first loaded, which comes after the base constructor has
            // handled the definition. The suffix is added to whatever Title holds at that time.
            this.Loaded += (s, e) =>
            {
                this.Title = this.Title + " | ID: " + MelrerexLicense.GetDeviceId();
            };
        }

        /// <summary>
        /// Builds the app definition that the base window consumes. It holds the app's identity
        /// fields and eight modules, added to def.Modules in the order they are declared. Every
        /// module except history gives a CustomViewBuilder lambda that passes the host panel and
        /// window on to one of the Build*View methods below.
        /// </summary>
        private static MelrerexAppDefinition BuildDefinition()
        {
            var def = new MelrerexAppDefinition
            {
                AppName = "LanbeTix",
                AppVersion = "2.6.0",
                Brand = "MELREREX IMAGE",
                Title = "Görsel Dönüştürme Merkezi",
                Subtitle = "Gerçek görsel dönüştürme, sıkıştırma ve optimizasyon aracı",
                AccentColor = "#EC4899",
                DataFileName = "lanbetix.json",
                Modules = new List<MelrerexModuleDefinition>()
            };

            // 1. DÖNÜŞTÜR
            var mConvert = new MelrerexModuleDefinition
            {
                Key = "convert",
                Title = "Dönüştür",
                Subtitle = "Görsel format değiştirme ve toplu dönüştürme",
                SingularName = "Dönüştürme",
                MetricLabel = "Dönüştürülen",
                WorkflowHint = "Görsellerinizi sürükleyip bırakarak istediğiniz formata dönüştürün.",
                CustomViewBuilder = (panel, window) => BuildConvertView(panel, window)
            };
            // Each builder lambda is a stored delegate, so a view is built only when the base
            // window calls CustomViewBuilder. Each Build*View method clears the panel first, so
            // building it again replaces the previous controls and resets their values.
            def.Modules.Add(mConvert);

            // 2. SIKIŞTIR
            var mCompress = new MelrerexModuleDefinition
            {
                Key = "compress",
                Title = "Sıkıştır",
                Subtitle = "Görsellerinizi optimize edin ve sıkıştırın",
                SingularName = "Sıkıştırma",
                MetricLabel = "Sıkıştırılan",
                WorkflowHint = "Görsel boyutlarını kalite kaybı olmadan veya kontrollü şekilde küçültün.",
                CustomViewBuilder = (panel, window) => BuildCompressView(panel, window)
            };
            def.Modules.Add(mCompress);

            // 3. BOYUTLANDIR
            var mResize = new MelrerexModuleDefinition
            {
                Key = "resize",
                Title = "Boyutlandır",
                Subtitle = "Görsel boyutlarını yeniden ayarlayın",
                SingularName = "Boyutlandırma",
                MetricLabel = "Boyutlandırılan",
                WorkflowHint = "Piksel veya yüzde bazlı boyutlandırma yapın, sosyal medya hazır şablonlarını kullanın.",
                CustomViewBuilder = (panel, window) => BuildResizeView(panel, window)
            };
            def.Modules.Add(mResize);

            // 4. FİLİGRAN
            var mWatermark = new MelrerexModuleDefinition
            {
                Key = "watermark",
                Title = "Filigran",
                Subtitle = "Görsellerinize yazı veya logo ekleyin",
                SingularName = "Filigran",
                MetricLabel = "Filigranlı",
                WorkflowHint = "Görsellerin üzerine yarı saydam metin veya logonuzu yerleştirin.",
                CustomViewBuilder = (panel, window) => BuildWatermarkView(panel, window)
            };
            def.Modules.Add(mWatermark);

            // 5. PDF / GÖRSEL
            var mPdf = new MelrerexModuleDefinition
            {
                Key = "pdf",
                Title = "PDF/Görsel",
                Subtitle = "PDF sayfa çıkarma ve görsel birleştirme",
                SingularName = "PDF İşlemi",
                MetricLabel = "PDF İşlemi",
                WorkflowHint = "Görsellerinizi tek bir PDF dosyasına birleştirin ya da PDF sayfalarını görsele çevirin.",
                CustomViewBuilder = (panel, window) => BuildPdfView(panel, window)
            };
            def.Modules.Add(mPdf);

            // 6. EXIF TEMİZLEME
            var mExif = new MelrerexModuleDefinition
            {
                Key = "exif",
                Title = "EXIF Temizle",
                Subtitle = "Fotoğraf meta verilerini temizleyin",
                SingularName = "EXIF Temizleme",
                MetricLabel = "EXIF Temizlenen",
                WorkflowHint = "Görsellerinizdeki konum (GPS) ve kamera meta verilerini temizleyerek gizliliğinizi koruyun.",
                CustomViewBuilder = (panel, window) => BuildExifView(panel, window)
            };
            def.Modules.Add(mExif);

            // 7. GEÇMİŞ
            var mHistory = new MelrerexModuleDefinition
            {
                Key = "history",
                Title = "Geçmiş",
                Subtitle = "Yapılan tüm görsel işlemlerinin geçmişi",
                SingularName = "Kayıt",
                MetricLabel = "Toplam İşlem",
                WorkflowHint = "Uygulama üzerinden yapılan tüm başarılı dönüştürme ve sıkıştırma işlemleri.",
                Fields = new List<MelrerexFieldDefinition>
                {
                    new MelrerexFieldDefinition { Key = "DosyaAdi", Label = "Dosya Adı", Type = "text", Required = true },
                    new MelrerexFieldDefinition { Key = "KaynakFormat", Label = "Kaynak Format", Type = "text", Required = true },
                    new MelrerexFieldDefinition { Key = "HedefFormat", Label = "Hedef Format", Type = "text", Required = true },
                    new MelrerexFieldDefinition { Key = "Islem", Label = "İşlem Tipi", Type = "text", Required = true },
                    new MelrerexFieldDefinition { Key = "BoyutFark", Label = "Boyut Farkı", Type = "text", Required = false },
                    new MelrerexFieldDefinition { Key = "Durum", Label = "İşlem Durumu", Type = "text", Required = true }
                }
            };
            // The history module is the only one that declares Fields. Its keys (DosyaAdi,
            // KaynakFormat, HedefFormat, Islem, BoyutFark, Durum) are exactly the column names the
            // handlers below write through GetTable("history"). The handlers also set _id,
            // _created and _updated, so the table for this module must carry those columns as
            // well; otherwise the DataRow indexer throws.
            def.Modules.Add(mHistory);

            // 8. AYARLAR
            var mSettings = new MelrerexModuleDefinition
            {
                Key = "settings",
                Title = "Ayarlar",
                Subtitle = "Uygulama varsayılan ayarları",
                SingularName = "Ayar",
                MetricLabel = "Yapılandırma",
                WorkflowHint = "Çıktı klasörü, varsayılan kalite ve lisans durumunu buradan yapılandırın.",
                CustomViewBuilder = (panel, window) => BuildSettingsView(panel, window)
            };
            def.Modules.Add(mSettings);

            return def;
        }

        // -- Utility Methods --

        private static Border CreateGlassCard()
        {
            // Returns a new Border on every call, so each view gets its own card. A WPF element
            // can have only one visual parent, so cards cannot be shared between views. The RGB
            // values set a dark fill with a slightly lighter outline.
            return new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(17, 24, 39)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(30, 41, 59)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(18),
                Margin = new Thickness(0, 0, 0, 16)
            };
        }

        /// <summary>
        /// Makes a clickable drop target that adds file paths into targetList, the same ListBox
        /// that CreateFileListControl displays. Both ways of adding (the dialog and drag-and-drop)
        /// skip a path that is already present. The handlers below rely on the list holding only
        /// strings, because they read it with Cast&lt;string&gt;.
        /// </summary>
        private static Grid CreateDragDropArea(ListBox targetList)
        {
            var grid = new Grid();
            // AllowDrop must be true on this Border for the DragOver and Drop handlers below to
            // receive events.
            var dropArea = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(15, 23, 42)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(55, 65, 81)),
                BorderThickness = new Thickness(1.5),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(20),
                MinHeight = 100,
                AllowDrop = true,
                Cursor = System.Windows.Input.Cursors.Hand
            };

            var dropText = new TextBlock
            {
                Text = "Görselleri Sürükleyip Buraya Bırakın veya Seçmek İçin Tıklayın",
                Foreground = new SolidColorBrush(Color.FromRgb(156, 163, 175)),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                FontWeight = FontWeights.Medium,
                FontSize = 13,
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = System.Windows.TextAlignment.Center
            };
            dropArea.Child = dropText;

            // Hover effects
            dropArea.MouseEnter += (s, e) => dropArea.Background = new SolidColorBrush(Color.FromRgb(30, 41, 59));
            // Hover colouring swaps in a new brush on enter and restores the base colour on leave;
            // MouseLeave uses the same RGB as the initial Background.
            dropArea.MouseLeave += (s, e) => dropArea.Background = new SolidColorBrush(Color.FromRgb(15, 23, 42));

            // File picker
            dropArea.MouseDown += (s, e) =>
            {
                // Only a pressed left button opens the picker; other mouse buttons do nothing
                // here.
                if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                {
                    // The dialog's Filter limits picking to the listed extensions, so this path
                    // does no extension check. The Drop handler repeats the same extension list in
                    // code because dropped files bypass the filter.
                    var dlg = new OpenFileDialog
                    {
                        Filter = "Görsel Dosyaları|*.png;*.jpg;*.jpeg;*.webp;*.avif;*.bmp;*.tiff;*.gif;*.ico;*.heic;*.pdf",
                        Multiselect = true,
                        Title = "Dönüştürülecek Görselleri Seçin"
                    };
                    if (dlg.ShowDialog() == true)
                    {
                        foreach (var file in dlg.FileNames)
                        {
                            // Duplicate check is an exact, case-sensitive string comparison of
                            // full paths. Adding the same file twice from one dialog or across
                            // several drops is ignored, but the same file under a path that
                            // differs only in letter case is added again.
                            if (!targetList.Items.Cast<string>().Contains(file))
                            {
                                targetList.Items.Add(file);
                            }
                        }
                    }
                }
            };

            // Drag Over
            dropArea.DragOver += (s, e) =>
            {
                // Accepting only FileDrop data makes the cursor show Copy for files from the shell
                // and None for anything else, such as dragged text.
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    e.Effects = DragDropEffects.Copy;
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                }
                // Marking the event handled keeps the Effects value set here from being overridden
                // by later handling.
                e.Handled = true;
            };

            // Drop handling
            dropArea.Drop += (s, e) =>
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    // FileDrop data is a string array of full paths; folders can appear in it too,
                    // but a folder has no listed extension and is dropped by the filter below.
                    var droppedFiles = (string[])e.Data.GetData(DataFormats.FileDrop);
                    foreach (var file in droppedFiles)
                    {
                        // Extension is lowercased so "Photo.JPG" matches ".jpg"; a file with no
                        // extension yields "" and is skipped.
                        var ext = Path.GetExtension(file).ToLowerInvariant();
                        var supported = new[] { ".jpg", ".jpeg", ".png", ".webp", ".avif", ".bmp", ".tiff", ".gif", ".ico", ".heic", ".pdf" };
                        if (supported.Contains(ext))
                        {
                            if (!targetList.Items.Cast<string>().Contains(file))
                            {
                                targetList.Items.Add(file);
                            }
                        }
                    }
                }
            };

            // The Border is wrapped in a Grid so callers get a layout container; the Grid has a
            // single child.
            grid.Children.Add(dropArea);
            return grid;
        }

        /// <summary>
        /// Styles the shared ListBox and places it above a two-column button row. The ListBox is
        /// created by the caller and passed in because the drop area and the run handler must
        /// reference the same instance. SelectionMode.Multiple lets a click toggle items on and off
        /// without holding modifier keys, which the remove button depends on.
        /// </summary>
        private static StackPanel CreateFileListControl(ListBox list)
        {
            var container = new StackPanel();

            // List styling
            list.MinHeight = 130;
            list.MaxHeight = 220;
            list.Background = new SolidColorBrush(Color.FromRgb(10, 15, 30));
            list.BorderBrush = new SolidColorBrush(Color.FromRgb(30, 41, 59));
            list.BorderThickness = new Thickness(1);
            list.Foreground = Brushes.White;
            list.Margin = new Thickness(0, 0, 0, 10);
            list.SelectionMode = SelectionMode.Multiple;

            var btnPanel = new Grid { Margin = new Thickness(0, 0, 0, 10) };
            btnPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            btnPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var btnRemove = new Button
            {
                Content = "Seçilenleri Çıkar",
                Height = 32,
                Margin = new Thickness(0, 0, 5, 0),
                Background = new SolidColorBrush(Color.FromRgb(31, 41, 55)),
                Foreground = Brushes.White
            };
            btnRemove.Click += (s, e) =>
            {
                // SelectedItems is copied to a List first. Removing an item from Items also
                // changes SelectedItems, and looping over it directly while removing would modify
                // the collection being enumerated.
                var selectedItems = list.SelectedItems.Cast<object>().ToList();
                foreach (var item in selectedItems)
                {
                    list.Items.Remove(item);
                }
            };

            var btnClear = new Button
            {
                Content = "Listeyi Temizle",
                Height = 32,
                Margin = new Thickness(5, 0, 0, 0),
                Background = new SolidColorBrush(Color.FromRgb(31, 41, 55)),
                Foreground = Brushes.White
            };
            // Clearing Items also empties the selection; the next run then stops at the empty-list
            // warning.
            btnClear.Click += (s, e) => list.Items.Clear();

            Grid.SetColumn(btnRemove, 0);
            btnPanel.Children.Add(btnRemove);

            Grid.SetColumn(btnClear, 1);
            btnPanel.Children.Add(btnClear);

            container.Children.Add(list);
            container.Children.Add(btnPanel);
            return container;
        }

        /// <summary>
        /// Lays out the given TextBox beside a browse button in a star/auto grid, so the box
        /// stretches and the button keeps its width. The chosen folder is written into
        /// txtPath.Text, which fires TextChanged on that box. The settings view relies on this to
        /// update the global output folder.
        /// </summary>
        private static Grid CreateFolderPicker(TextBox txtPath)
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            txtPath.Height = 36;
            txtPath.VerticalContentAlignment = VerticalAlignment.Center;
            txtPath.Padding = new Thickness(8, 0, 8, 0);
            txtPath.Margin = new Thickness(0, 0, 8, 0);

            var btnBrowse = new Button
            {
                Content = " Klasör Seç... ",
                Width = 110,
                Height = 36
            };
            btnBrowse.Click += (s, e) =>
            {
                // OpenFolderDialog comes from Microsoft.Win32; FolderName holds the full path of
                // the chosen folder after a true result.
                var dialog = new OpenFolderDialog
                {
                    Title = "Çıktı Hedef Klasörünü Seçin"
                };
                if (dialog.ShowDialog() == true)
                {
                    txtPath.Text = dialog.FolderName;
                }
            };

            Grid.SetColumn(txtPath, 0);
            grid.Children.Add(txtPath);

            Grid.SetColumn(btnBrowse, 1);
            grid.Children.Add(btnBrowse);

            return grid;
        }

        /// <summary>
        /// Chooses the output directory when a view's own folder box is blank. A non-blank global
        /// OutputDirectory wins; otherwise the source file's directory is used. For example, with
        /// no global folder, "C:\img\a.png" gives "C:\img". Path.GetDirectoryName returns null for
        /// a root path, and the "" fallback then makes Path.Combine produce a relative destination.
        /// </summary>
        private static string GetTargetOutputFolder(string fallbackFile)
        {
            // IsNullOrWhiteSpace treats "   " the same as empty, matching how the views trim their
            // own folder text before testing it.
            if (!string.IsNullOrWhiteSpace(ConvertSettings.OutputDirectory))
            {
                return ConvertSettings.OutputDirectory;
            }
            return Path.GetDirectoryName(fallbackFile) ?? "";
        }

        // ---------------- View Construction ----------------

        private static void BuildConvertView(StackPanel panel, DetailedMelrerexWindow window)
        {
            // Clearing first lets the base window call this builder again without stacking a
            // second set of controls under the old ones.
            panel.Children.Clear();

            var card = CreateGlassCard();
            var cardStack = new StackPanel();
            card.Child = cardStack;

            cardStack.Children.Add(new TextBlock
            {
                Text = "Görsel Dosyalarını Dönüştürün",
                FontSize = 18,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                Margin = new Thickness(0, 0, 0, 6)
            });

            cardStack.Children.Add(new TextBlock
            {
                Text = "Toplu veya tekli dönüştürmek istediğiniz görselleri yükleyin, çıktı formatını seçin.",
                Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)),
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 16)
            });

            // This single ListBox is shared by the drop area, the list/button control and the run
            // handler below; all three capture the same instance.
            var list = new ListBox();
            cardStack.Children.Add(CreateDragDropArea(list));
            cardStack.Children.Add(CreateFileListControl(list));

            // Format Picker
            cardStack.Children.Add(new TextBlock
            {
                Text = "Hedef Format *",
                Foreground = new SolidColorBrush(Color.FromRgb(203, 213, 225)),
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 0, 0, 6)
            });

            var comboFormat = new ComboBox
            {
                Height = 36,
                Margin = new Thickness(0, 0, 0, 16)
            };
            comboFormat.Items.Add("WEBP");
            comboFormat.Items.Add("AVIF");
            comboFormat.Items.Add("PNG");
            comboFormat.Items.Add("JPG");
            comboFormat.Items.Add("BMP");
            comboFormat.Items.Add("TIFF");
            comboFormat.Items.Add("GIF");
            comboFormat.Items.Add("ICO");
            comboFormat.Items.Add("HEIC");
            // Index 0 preselects WEBP, so a format is already chosen even if the user never opens
            // the combo.
            comboFormat.SelectedIndex = 0;
            cardStack.Children.Add(comboFormat);

            // Custom output folder path
            cardStack.Children.Add(new TextBlock
            {
                Text = "Özel Çıktı Klasörü (Boş bırakılırsa kaynak dizine kaydedilir)",
                Foreground = new SolidColorBrush(Color.FromRgb(203, 213, 225)),
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 0, 0, 6)
            });

            // The box is filled from the global folder when the view is built. At run time a blank
            // box defers to GetTargetOutputFolder, which rechecks the current global value and
            // then the source directory.
            var txtOutFolder = new TextBox
            {
                Text = ConvertSettings.OutputDirectory
            };
            cardStack.Children.Add(CreateFolderPicker(txtOutFolder));

            // Progress bar
            var progress = new ProgressBar
            {
                Minimum = 0,
                Maximum = 100,
                Value = 0,
                Height = 10,
                Margin = new Thickness(0, 16, 0, 10),
                Visibility = Visibility.Collapsed
            };
            cardStack.Children.Add(progress);

            panel.Children.Add(card);

            // Convert Button
            window.AddStyledButton(panel, "Dönüştürmeyi Başlat", async (s, e) =>
            {
                // Stops before any UI or thread work when the list is empty. This also guarantees
                // total is at least 1, so the progress division below never divides by zero.
                if (list.Items.Count == 0)
                {
                    MessageBox.Show("Lütfen dönüştürülecek görselleri ekleyin.", "Melrerex – Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Read on the UI thread before Task.Run: WPF controls may only be touched from
                // their own thread, so the loop uses these captured strings instead of the
                // controls.
                string targetFormat = comboFormat.SelectedItem?.ToString() ?? "WEBP";
                string customFolder = txtOutFolder.Text.Trim();

                window.SetStatusText("Dönüştürme işlemi başladı...");
                progress.Visibility = Visibility.Visible;
                progress.Value = 0;

                // A snapshot of the list is taken here, so adding or removing items while the
                // batch runs does not affect which files are processed.
                var files = list.Items.Cast<string>().ToList();
                int total = files.Count;
                int successCount = 0;

                // The conversion runs off the UI thread so the window stays responsive. Each UI
                // update inside goes through Dispatcher.Invoke, which blocks the worker until the
                // UI thread has run the lambda. That keeps the history table and the log touched
                // only on the UI thread, and in order.
                await System.Threading.Tasks.Task.Run(() =>
                {
                    for (int i = 0; i < total; i++)
                    {
                        var file = files[i];
                        try
                        {
                            // A non-blank folder from this view's box takes priority; otherwise
                            // the global setting or the source directory is used, as decided in
                            // GetTargetOutputFolder.
                            string outPath = string.IsNullOrWhiteSpace(customFolder)
                                ? GetTargetOutputFolder(file)
                                : customFolder;

                            // CreateDirectory does nothing when the folder already exists and
                            // creates any missing parent folders, so it is safe to call once per
                            // file.
                            Directory.CreateDirectory(outPath);

                            string newExt = "." + targetFormat.ToLowerInvariant();
                            // The output name keeps the source base name and adds a suffix and the
                            // new extension, e.g. "photo.png" with JPG becomes
                            // "photo_converted.jpg". Because of the suffix the source is not
                            // overwritten even when the output lands in the same folder, but two
                            // sources with the same base name in different folders can target the
                            // same file in a shared output folder.
                            string outName = Path.GetFileNameWithoutExtension(file) + "_converted" + newExt;
                            string dest = Path.Combine(outPath, outName);

                            using (var image = new MagickImage(file))
                            {
                                // Maps the combo text to an ImageMagick format; the final arm
                                // falls back to WebP for any text not listed. The chosen Format,
                                // not the file extension, decides the encoder used by Write.
                                image.Format = targetFormat switch
                                {
                                    "WEBP" => MagickFormat.WebP,
                                    "AVIF" => MagickFormat.Avif,
                                    "PNG" => MagickFormat.Png,
                                    "JPG" => MagickFormat.Jpg,
                                    "BMP" => MagickFormat.Bmp,
                                    "TIFF" => MagickFormat.Tiff,
                                    "GIF" => MagickFormat.Gif,
                                    "ICO" => MagickFormat.Ico,
                                    "HEIC" => MagickFormat.Heic,
                                    _ => MagickFormat.WebP
                                };
                                // Takes the global default quality (30–100 from the settings
                                // slider, 90 if never changed) for every target format.
                                image.Quality = (uint)ConvertSettings.DefaultQuality;
                                if (image.Format == MagickFormat.Ico)
                                {
                                    // Greater = true makes this a shrink-only resize that fits
                                    // within 256×256 and keeps the aspect ratio. For example,
                                    // 1024×768 becomes 256×192, while a 128×128 image is left
                                    // unchanged.
                                    image.Resize(new MagickGeometry(256, 256) { Greater = true });
                                }
                                image.Write(dest);
                            }

                            // Times are copied after the using block has disposed the image, so
                            // the written file is complete before its timestamps are set.
                            if (ConvertSettings.PreserveDate)
                            {
                                File.SetCreationTime(dest, File.GetCreationTime(file));
                                File.SetLastWriteTime(dest, File.GetLastWriteTime(file));
                            }

                            // Counted on the worker thread only; the UI thread reads it after the
                            // await, once the loop has finished.
                            successCount++;
                            window.Dispatcher.Invoke(() =>
                            {
                                window.Log($"Dönüştürüldü: {Path.GetFileName(file)} -> {Path.GetFileName(dest)}");
                                
                                var fileInfoOld = new FileInfo(file);
                                var fileInfoNew = new FileInfo(dest);
                                // Sizes are shown in KB with one decimal, e.g. 20480 bytes → 20.0
                                // KB and 7373 bytes → 7.2 KB. Both files are read again from disk
                                // here, after the write has finished.
                                string boyutFark = $"{(fileInfoOld.Length / 1024.0):0.0} KB -> {(fileInfoNew.Length / 1024.0):0.0} KB";

                                var historyTable = window.GetTable("history");
                                var row = historyTable.NewRow();
                                // Format "N" gives 32 hex digits without hyphens as the row id.
                                // Created and updated hold the same minute-resolution local time,
                                // because the row is new.
                                row["_id"] = Guid.NewGuid().ToString("N");
                                row["_created"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                                row["_updated"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                                row["DosyaAdi"] = Path.GetFileName(file);
                                row["KaynakFormat"] = Path.GetExtension(file).TrimStart('.').ToUpperInvariant();
                                row["HedefFormat"] = targetFormat;
                                row["Islem"] = "Format Dönüştürme";
                                row["BoyutFark"] = boyutFark;
                                row["Durum"] = "Başarılı";
                                // The row is added only on success; a failed file produces a log
                                // line and no history row.
                                historyTable.Rows.Add(row);
                            });
                        }
                        catch (Exception ex)
                        {
                            // Any exception for one file (unreadable input, unsupported format,
                            // write or timestamp failure) is logged and the loop goes on to the
                            // next file.
                            window.Dispatcher.Invoke(() =>
                            {
                                window.Log($"Hata ({Path.GetFileName(file)}): {ex.Message}");
                            });
                        }

                        // Progress is updated after the try/catch, so failed files still advance
                        // it. For example, with 3 files the bar moves to 33, 66 and 100, since
                        // (int) truncates 33.33 and 66.67.
                        int currentProgress = (int)(((double)(i + 1) / total) * 100);
                        window.Dispatcher.Invoke(() => progress.Value = currentProgress);
                    }
                });

                // Save runs once after the whole batch, and also when every file failed; the
                // history rows added above are only in the table until then.
                window.Save();
                progress.Visibility = Visibility.Collapsed;
                window.SetStatusText("Dönüştürme işlemi tamamlandı.");
                MessageBox.Show($"{successCount} adet görsel başarıyla dönüştürüldü!", "Melrerex – Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
            });
        }

        /// <summary>
        /// Re-encodes each listed file in its own format (the extension is kept) using the chosen
        /// lossy quality or PNG compression level. It can also remove metadata profiles and turn on
        /// line interlacing. The pipeline matches the convert view: snapshot the list, process on a
        /// worker, report and add history through the dispatcher, then Save.
        /// </summary>
        private static void BuildCompressView(StackPanel panel, DetailedMelrerexWindow window)
        {
            panel.Children.Clear();

            var card = CreateGlassCard();
            var cardStack = new StackPanel();
            card.Child = cardStack;

            cardStack.Children.Add(new TextBlock
            {
                Text = "Görselleri Sıkıştırın ve Optimize Edin",
                FontSize = 18,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                Margin = new Thickness(0, 0, 0, 6)
            });

            cardStack.Children.Add(new TextBlock
            {
                Text = "Web ve sosyal medya uyumlu sıkıştırma ayarlarıyla görsellerinizin kalitesini korurken dosya boyutlarını ciddi oranda küçültün.",
                Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)),
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 16)
            });

            var list = new ListBox();
            cardStack.Children.Add(CreateDragDropArea(list));
            cardStack.Children.Add(CreateFileListControl(list));

            // Compress mode
            cardStack.Children.Add(new TextBlock
            {
                Text = "Sıkıştırma Tipi",
                Foreground = new SolidColorBrush(Color.FromRgb(203, 213, 225)),
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 0, 0, 6)
            });

            // The two RadioButtons share a parent and have no GroupName, so WPF groups them by
            // parent and checking one unchecks the other.
            var radioLossy = new RadioButton
            {
                Content = "Kayıplı Sıkıştırma (Yüksek Oran)",
                IsChecked = true,
                Foreground = Brushes.White,
                Margin = new Thickness(0, 0, 0, 6)
            };
            var radioLossless = new RadioButton
            {
                Content = "Kayıpsız Sıkıştırma (Maksimum Kalite)",
                Foreground = Brushes.White,
                Margin = new Thickness(0, 0, 0, 16)
            };
            cardStack.Children.Add(radioLossy);
            cardStack.Children.Add(radioLossless);

            // Custom Quality Slider
            var txtQuality = new TextBlock
            {
                Text = $"Sıkıştırma Kalite Seviyesi: %80",
                Foreground = new SolidColorBrush(Color.FromRgb(203, 213, 225)),
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 0, 0, 6)
            };
            cardStack.Children.Add(txtQuality);

            // Snaps to multiples of 5 between 10 and 100. The label is updated from the snapped
            // value by the handler below, and it starts at 80 to match the initial label text.
            var qualitySlider = new Slider
            {
                Minimum = 10,
                Maximum = 100,
                Value = 80,
                TickFrequency = 5,
                IsSnapToTickEnabled = true,
                Margin = new Thickness(0, 0, 0, 16)
            };
            qualitySlider.ValueChanged += (s, e) =>
            {
                txtQuality.Text = $"Sıkıştırma Kalite Seviyesi: %{qualitySlider.Value}";
            };
            cardStack.Children.Add(qualitySlider);

            // Advanced optimizations
            cardStack.Children.Add(new TextBlock
            {
                Text = "Hazır Optimizasyon Ayarları",
                Foreground = new SolidColorBrush(Color.FromRgb(203, 213, 225)),
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 0, 0, 6)
            });

            var webOptimizeChk = new CheckBox
            {
                Content = "Web İçin Optimize Et (Düşük Web Gecikmesi)",
                IsChecked = true,
                Foreground = Brushes.White,
                Margin = new Thickness(0, 0, 0, 6)
            };

            var stripMetaDataChk = new CheckBox
            {
                Content = "Gereksiz Meta Verileri (EXIF) Temizle (Dosya boyutu düşürür)",
                IsChecked = true,
                Foreground = Brushes.White,
                Margin = new Thickness(0, 0, 0, 16)
            };

            cardStack.Children.Add(webOptimizeChk);
            cardStack.Children.Add(stripMetaDataChk);

            // Output directory
            cardStack.Children.Add(new TextBlock
            {
                Text = "Kaydedilecek Konum (Boş bırakılırsa kaynak dizine kaydedilir)",
                Foreground = new SolidColorBrush(Color.FromRgb(203, 213, 225)),
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 0, 0, 6)
            });

            var txtOutFolder = new TextBox
            {
                Text = ConvertSettings.OutputDirectory
            };
            cardStack.Children.Add(CreateFolderPicker(txtOutFolder));

            var progress = new ProgressBar
            {
                Minimum = 0,
                Maximum = 100,
                Value = 0,
                Height = 10,
                Margin = new Thickness(0, 16, 0, 10),
                Visibility = Visibility.Collapsed
            };
            cardStack.Children.Add(progress);

            panel.Children.Add(card);

            window.AddStyledButton(panel, "Sıkıştırmayı Başlat", async (s, e) =>
            {
                if (list.Items.Count == 0)
                {
                    MessageBox.Show("Lütfen sıkıştırılacak görselleri ekleyin.", "Melrerex – Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Options are read on the UI thread before the worker starts, because the loop
                // cannot touch these controls.
                int quality = (int)qualitySlider.Value;
                bool lossless = radioLossless.IsChecked == true;
                bool webOptimize = webOptimizeChk.IsChecked == true;
                bool stripExif = stripMetaDataChk.IsChecked == true;
                string customFolder = txtOutFolder.Text.Trim();

                window.SetStatusText("Görseller sıkıştırılıyor...");
                progress.Visibility = Visibility.Visible;
                progress.Value = 0;

                var files = list.Items.Cast<string>().ToList();
                int total = files.Count;
                int successCount = 0;

                await System.Threading.Tasks.Task.Run(() =>
                {
                    for (int i = 0; i < total; i++)
                    {
                        var file = files[i];
                        try
                        {
                            string outPath = string.IsNullOrWhiteSpace(customFolder)
                                ? GetTargetOutputFolder(file)
                                : customFolder;

                            Directory.CreateDirectory(outPath);

                            // Keeps the original extension with an "_optimized" suffix, e.g.
                            // "shot.jpg" becomes "shot_optimized.jpg", so Write encodes in the
                            // source's own format.
                            string outName = Path.GetFileNameWithoutExtension(file) + "_optimized" + Path.GetExtension(file);
                            string dest = Path.Combine(outPath, outName);

                            using (var image = new MagickImage(file))
                            {
                                if (lossless)
                                {
                                    // In lossless mode only the PNG "compression-level" define is
                                    // set to 9, and Quality is not assigned. That define is a PNG
                                    // encoder setting, so for other formats the image is written
                                    // with whatever quality ImageMagick chooses.
                                    image.Settings.SetDefine(MagickFormat.Png, "compression-level", "9");
                                }
                                else
                                {
                                    // The lossy path passes the slider value straight through,
                                    // e.g. 80 → quality 80.
                                    image.Quality = (uint)quality;
                                }

                                if (stripExif)
                                {
                                    // Removes the exif, iptc and xmp profiles by name; removing a
                                    // profile the image does not have does nothing.
                                    image.RemoveProfile("exif");
                                    image.RemoveProfile("iptc");
                                    image.RemoveProfile("xmp");
                                }

                                if (webOptimize)
                                {
                                    // Line interlacing stores JPEG and PNG outputs progressively,
                                    // so a browser can draw a rough image before the whole file
                                    // has arrived.
                                    image.Settings.Interlace = Interlace.Line;
                                }

                                image.Write(dest);
                            }

                            if (ConvertSettings.PreserveDate)
                            {
                                File.SetCreationTime(dest, File.GetCreationTime(file));
                                File.SetLastWriteTime(dest, File.GetLastWriteTime(file));
                            }

                            successCount++;
                            window.Dispatcher.Invoke(() =>
                            {
                                var fileInfoOld = new FileInfo(file);
                                var fileInfoNew = new FileInfo(dest);
                                string boyutFark = $"{(fileInfoOld.Length / 1024.0):0.0} KB -> {(fileInfoNew.Length / 1024.0):0.0} KB";
                                window.Log($"Sıkıştırıldı: {Path.GetFileName(file)} ({boyutFark})");

                                var table = window.GetTable("history");
                                var row = table.NewRow();
                                row["_id"] = Guid.NewGuid().ToString("N");
                                row["_created"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                                row["_updated"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                                row["DosyaAdi"] = Path.GetFileName(file);
                                row["KaynakFormat"] = Path.GetExtension(file).TrimStart('.').ToUpperInvariant();
                                // Source and target formats are both taken from the source
                                // extension, because compression keeps the format.
                                row["HedefFormat"] = Path.GetExtension(file).TrimStart('.').ToUpperInvariant();
                                row["Islem"] = "Görsel Sıkıştırma";
                                row["BoyutFark"] = boyutFark;
                                row["Durum"] = "Başarılı";
                                table.Rows.Add(row);
                            });
                        }
                        catch (Exception ex)
                        {
                            window.Dispatcher.Invoke(() =>
                            {
                                window.Log($"Hata ({Path.GetFileName(file)}): {ex.Message}");
                            });
                        }

                        int currentProgress = (int)(((double)(i + 1) / total) * 100);
                        window.Dispatcher.Invoke(() => progress.Value = currentProgress);
                    }
                });

                window.Save();
                progress.Visibility = Visibility.Collapsed;
                window.SetStatusText("Sıkıştırma işlemi tamamlandı.");
                MessageBox.Show($"{successCount} adet görsel optimize edildi!", "Melrerex – Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
            });
        }

        /// <summary>
        /// Scales each listed file either by percentage or to a pixel box, keeping its format with
        /// a "_resized" suffix. A preset combo only fills the width and height boxes; the run
        /// handler reads the boxes and the slider, not the preset itself. The batch pipeline
        /// matches the other views.
        /// </summary>
        private static void BuildResizeView(StackPanel panel, DetailedMelrerexWindow window)
        {
            panel.Children.Clear();

            var card = CreateGlassCard();
            var cardStack = new StackPanel();
            card.Child = cardStack;

            cardStack.Children.Add(new TextBlock
            {
                Text = "Boyutlandırma Modülü",
                FontSize = 18,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                Margin = new Thickness(0, 0, 0, 6)
            });

            cardStack.Children.Add(new TextBlock
            {
                Text = "Görsellerinizin genişlik/yükseklik piksellerini veya yüzde oranlarını toplu şekilde ölçeklendirin.",
                Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)),
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 16)
            });

            var list = new ListBox();
            cardStack.Children.Add(CreateDragDropArea(list));
            cardStack.Children.Add(CreateFileListControl(list));

            // Social media presets
            cardStack.Children.Add(new TextBlock
            {
                Text = "Hazır Şablon Boyutları (Sosyal Medya)",
                Foreground = new SolidColorBrush(Color.FromRgb(203, 213, 225)),
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 0, 0, 6)
            });

            // Index 0 means manual entry, and the preset handler below leaves the boxes untouched
            // for it. Indexes 1–6 line up with the cases in that handler's switch.
            var comboPreset = new ComboBox
            {
                Height = 36,
                Margin = new Thickness(0, 0, 0, 16)
            };
            comboPreset.Items.Add("Manuel Boyutlandırma (Aşağıdaki piksel veya yüzde alanlarını kullanın)");
            comboPreset.Items.Add("Instagram Gönderi (1080 x 1080)");
            comboPreset.Items.Add("Instagram Hikaye (1080 x 1920)");
            comboPreset.Items.Add("YouTube Kapak Görseli (1280 x 720)");
            comboPreset.Items.Add("Web Banner Manzara (1920 x 1080)");
            comboPreset.Items.Add("WhatsApp Gönderi (800 x 800)");
            comboPreset.Items.Add("E-Ticaret Kare Ürün Görseli (1000 x 1000)");
            comboPreset.SelectedIndex = 0;
            cardStack.Children.Add(comboPreset);

            // Manual pixel sizing
            var pixelGrid = new Grid { Margin = new Thickness(0, 0, 0, 12) };
            // Two equal star columns put the width and height boxes side by side at half width
            // each.
            pixelGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            pixelGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var txtWidth = new TextBox
            {
                Height = 36,
                Margin = new Thickness(0, 0, 6, 0),
                VerticalContentAlignment = VerticalAlignment.Center,
                Padding = new Thickness(8, 0, 8, 0)
            };
            var stackW = new StackPanel();
            stackW.Children.Add(new TextBlock { Text = "Genişlik (Piksel)", Foreground = new SolidColorBrush(Color.FromRgb(203, 213, 225)), FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 4) });
            stackW.Children.Add(txtWidth);
            Grid.SetColumn(stackW, 0);
            pixelGrid.Children.Add(stackW);

            var txtHeight = new TextBox
            {
                Height = 36,
                Margin = new Thickness(6, 0, 0, 0),
                VerticalContentAlignment = VerticalAlignment.Center,
                Padding = new Thickness(8, 0, 8, 0)
            };
            var stackH = new StackPanel();
            stackH.Children.Add(new TextBlock { Text = "Yükseklik (Piksel)", Foreground = new SolidColorBrush(Color.FromRgb(203, 213, 225)), FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 4) });
            stackH.Children.Add(txtHeight);
            Grid.SetColumn(stackH, 1);
            pixelGrid.Children.Add(stackH);

            cardStack.Children.Add(pixelGrid);

            // Keep aspect ratio check
            var aspectCheck = new CheckBox
            {
                Content = "En/Boy Oranını Koru (Aspect Ratio)",
                IsChecked = true,
                Foreground = Brushes.White,
                Margin = new Thickness(0, 0, 0, 12)
            };
            cardStack.Children.Add(aspectCheck);

            // Percentage scaling
            var pctText = new TextBlock
            {
                Text = "Yüzde İle Küçült (Piksel yerine yüzdelik ölçeklendir): %100",
                Foreground = new SolidColorBrush(Color.FromRgb(203, 213, 225)),
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 0, 0, 6)
            };
            cardStack.Children.Add(pctText);

            // The slider sets the mode: any value below 100 selects percentage scaling, and
            // exactly 100 selects pixel scaling from the text boxes.
            var pctSlider = new Slider
            {
                Minimum = 10,
                Maximum = 100,
                Value = 100,
                TickFrequency = 10,
                IsSnapToTickEnabled = true,
                Margin = new Thickness(0, 0, 0, 16)
            };
            pctSlider.ValueChanged += (s, e) =>
            {
                pctText.Text = $"Yüzde İle Küçült (Piksel yerine yüzdelik ölçeklendir): %{pctSlider.Value}";
            };
            cardStack.Children.Add(pctSlider);

            // Preset selection logic
            comboPreset.SelectionChanged += (s, e) =>
            {
                // Picking a preset resets the slider to 100 so pixel mode is active, turns on
                // aspect ratio and writes the preset size into both boxes. Going back to index 0
                // keeps the last preset's numbers, which then act as manual values.
                if (comboPreset.SelectedIndex > 0)
                {
                    pctSlider.Value = 100;
                    aspectCheck.IsChecked = true;
                    // For example, index 3 sets 1280 × 720; with aspect ratio kept, a 4000×3000
                    // photo is then fitted inside that box as 960×720.
                    switch (comboPreset.SelectedIndex)
                    {
                        case 1: txtWidth.Text = "1080"; txtHeight.Text = "1080"; break;
                        case 2: txtWidth.Text = "1080"; txtHeight.Text = "1920"; break;
                        case 3: txtWidth.Text = "1280"; txtHeight.Text = "720"; break;
                        case 4: txtWidth.Text = "1920"; txtHeight.Text = "1080"; break;
                        case 5: txtWidth.Text = "800"; txtHeight.Text = "800"; break;
                        case 6: txtWidth.Text = "1000"; txtHeight.Text = "1000"; break;
                    }
                }
            };

            // Output folder
            cardStack.Children.Add(new TextBlock
            {
                Text = "Kaydedilecek Konum (Boş bırakılırsa kaynak dizine kaydedilir)",
                Foreground = new SolidColorBrush(Color.FromRgb(203, 213, 225)),
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 0, 0, 6)
            });

            var txtOutFolder = new TextBox { Text = ConvertSettings.OutputDirectory };
            cardStack.Children.Add(CreateFolderPicker(txtOutFolder));

            var progress = new ProgressBar
            {
                Minimum = 0,
                Maximum = 100,
                Value = 0,
                Height = 10,
                Margin = new Thickness(0, 16, 0, 10),
                Visibility = Visibility.Collapsed
            };
            cardStack.Children.Add(progress);

            panel.Children.Add(card);

            window.AddStyledButton(panel, "Boyutlandırmayı Başlat", async (s, e) =>
            {
                if (list.Items.Count == 0)
                {
                    MessageBox.Show("Lütfen boyutlandırılacak görselleri ekleyin.", "Melrerex – Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                int widthVal = 0, heightVal = 0;
                // The slider snaps to steps of 10, so percent is one of 10, 20, …, 100.
                int percent = (int)pctSlider.Value;
                bool keepAspect = aspectCheck.IsChecked == true;
                string customFolder = txtOutFolder.Text.Trim();

                // Pixel values are parsed and checked only when percent is 100. In percentage mode
                // widthVal and heightVal stay 0 and the boxes are ignored.
                if (percent == 100)
                {
                    // TryParse leaves 0 for empty or non-numeric text, so a blank box acts as "not
                    // given".
                    int.TryParse(txtWidth.Text, out widthVal);
                    int.TryParse(txtHeight.Text, out heightVal);

                    // One positive dimension is enough; the warning appears only when neither box
                    // holds a positive number.
                    if (widthVal <= 0 && heightVal <= 0)
                    {
                        MessageBox.Show("Lütfen geçerli bir piksel genişlik/yükseklik değeri girin veya bir hazır şablon seçin ya da yüzde kaydırıcısını ayarlayın.", "Melrerex – Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }

                window.SetStatusText("Görseller boyutlandırılıyor...");
                progress.Visibility = Visibility.Visible;
                progress.Value = 0;

                var files = list.Items.Cast<string>().ToList();
                int total = files.Count;
                int successCount = 0;

                await System.Threading.Tasks.Task.Run(() =>
                {
                    for (int i = 0; i < total; i++)
                    {
                        var file = files[i];
                        try
                        {
                            string outPath = string.IsNullOrWhiteSpace(customFolder)
                                ? GetTargetOutputFolder(file)
                                : customFolder;

                            Directory.CreateDirectory(outPath);

                            string outName = Path.GetFileNameWithoutExtension(file) + "_resized" + Path.GetExtension(file);
                            string dest = Path.Combine(outPath, outName);

                            using (var image = new MagickImage(file))
                            {
                                // Percentage scaling is applied to both axes, e.g. 50 turns
                                // 4000×3000 into 2000×1500.
                                if (percent < 100)
                                {
                                    image.Resize(new Percentage(percent));
                                }
                                else
                                {
                                    // A missing or non-positive dimension falls back to the
                                    // image's own size. For example, width 1080 alone on a
                                    // 4000×3000 image gives the box 1080×3000, and with aspect
                                    // ratio kept the image fits inside it as 1080×810.
                                    uint w = widthVal > 0 ? (uint)widthVal : image.Width;
                                    uint h = heightVal > 0 ? (uint)heightVal : image.Height;

                                    var geometry = new MagickGeometry(w, h);
                                    // Unchecking aspect ratio sets IgnoreAspectRatio, which
                                    // stretches the image to exactly w×h; otherwise the image is
                                    // fitted inside the w×h box.
                                    geometry.IgnoreAspectRatio = !keepAspect;

                                    image.Resize(geometry);
                                }

                                image.Write(dest);
                            }

                            if (ConvertSettings.PreserveDate)
                            {
                                File.SetCreationTime(dest, File.GetCreationTime(file));
                                File.SetLastWriteTime(dest, File.GetLastWriteTime(file));
                            }

                            successCount++;
                            window.Dispatcher.Invoke(() =>
                            {
                                var fileInfoOld = new FileInfo(file);
                                var fileInfoNew = new FileInfo(dest);
                                string oldSize = $"{(fileInfoOld.Length / 1024.0):0.0} KB";
                                string newSize = $"{(fileInfoNew.Length / 1024.0):0.0} KB";
                                window.Log($"Boyutlandırıldı: {Path.GetFileName(file)} ({oldSize} -> {newSize})");

                                var table = window.GetTable("history");
                                var row = table.NewRow();
                                row["_id"] = Guid.NewGuid().ToString("N");
                                row["_created"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                                row["_updated"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                                row["DosyaAdi"] = Path.GetFileName(file);
                                row["KaynakFormat"] = Path.GetExtension(file).TrimStart('.').ToUpperInvariant();
                                row["HedefFormat"] = Path.GetExtension(file).TrimStart('.').ToUpperInvariant();
                                row["Islem"] = "Görsel Boyutlandırma";
                                // Both sizes are already formatted strings, so the history value
                                // uses the same "old -> new" KB text as the log line.
                                row["BoyutFark"] = $"{oldSize} -> {newSize}";
                                row["Durum"] = "Başarılı";
                                table.Rows.Add(row);
                            });
                        }
                        catch (Exception ex)
                        {
                            window.Dispatcher.Invoke(() =>
                            {
                                window.Log($"Hata ({Path.GetFileName(file)}): {ex.Message}");
                            });
                        }

                        int currentProgress = (int)(((double)(i + 1) / total) * 100);
                        window.Dispatcher.Invoke(() => progress.Value = currentProgress);
                    }
                });

                window.Save();
                progress.Visibility = Visibility.Collapsed;
                window.SetStatusText("Boyutlandırma işlemi tamamlandı.");
                MessageBox.Show($"{successCount} adet görsel başarıyla boyutlandırıldı!", "Melrerex – Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
            });
        }

        /// <summary>
        /// Draws either a text annotation or a scaled, faded logo onto each listed file at one of
        /// five positions and writes it with a "_watermark" suffix. The type combo only swaps which
        /// input panel is visible; the run handler decides the type from the combo index and checks
        /// only the inputs for that type.
        /// </summary>
        private static void BuildWatermarkView(StackPanel panel, DetailedMelrerexWindow window)
        {
            panel.Children.Clear();

            var card = CreateGlassCard();
            var cardStack = new StackPanel();
            card.Child = cardStack;

            cardStack.Children.Add(new TextBlock
            {
                Text = "Görsellere Filigran (Watermark) Ekleyin",
                FontSize = 18,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                Margin = new Thickness(0, 0, 0, 6)
            });

            cardStack.Children.Add(new TextBlock
            {
                Text = "Görsellerinizin çalınmasını önlemek için üzerine yarı saydam telif hakkı metinleri veya logonuzu ekleyin.",
                Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)),
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 16)
            });

            var list = new ListBox();
            cardStack.Children.Add(CreateDragDropArea(list));
            cardStack.Children.Add(CreateFileListControl(list));

            cardStack.Children.Add(new TextBlock
            {
                Text = "Filigran Tipi",
                Foreground = new SolidColorBrush(Color.FromRgb(203, 213, 225)),
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 0, 0, 6)
            });

            // Index 0 is text and index 1 is logo; both the visibility switch and the run handler
            // test the index, not the item text.
            var comboType = new ComboBox
            {
                Height = 36,
                Margin = new Thickness(0, 0, 0, 16)
            };
            comboType.Items.Add("Yazı (Metin) Filigranı");
            comboType.Items.Add("Logo (Görsel) Filigranı");
            comboType.SelectedIndex = 0;
            cardStack.Children.Add(comboType);

            // Text layout
            var txtTextLayout = new StackPanel();
            txtTextLayout.Children.Add(new TextBlock
            {
                Text = "Eklenecek Yazı Metni *",
                Foreground = new SolidColorBrush(Color.FromRgb(203, 213, 225)),
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 0, 0, 6)
            });
            // Starts with a default text, so the empty-text check in the handler fires only if the
            // user clears it.
            var txtWatermark = new TextBox
            {
                Height = 36,
                Margin = new Thickness(0, 0, 0, 10),
                Text = "MELREREX ECOSYSTEM",
                VerticalContentAlignment = VerticalAlignment.Center,
                Padding = new Thickness(8, 0, 8, 0)
            };
            txtTextLayout.Children.Add(txtWatermark);

            txtTextLayout.Children.Add(new TextBlock
            {
                Text = "Yazı Boyutu (Piksel)",
                Foreground = new SolidColorBrush(Color.FromRgb(203, 213, 225)),
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 0, 0, 6)
            });
            // Font size in points from 12 to 120 in steps of 6, passed to FontPointsize as an int.
            var fontSlider = new Slider
            {
                Minimum = 12, Maximum = 120, Value = 48, TickFrequency = 6, IsSnapToTickEnabled = true,
                Margin = new Thickness(0, 0, 0, 16)
            };
            txtTextLayout.Children.Add(fontSlider);
            cardStack.Children.Add(txtTextLayout);

            // Logo layout
            var logoLayout = new StackPanel { Visibility = Visibility.Collapsed };
            logoLayout.Children.Add(new TextBlock
            {
                Text = "Logo Dosyası Seçin (.png, .jpg) *",
                Foreground = new SolidColorBrush(Color.FromRgb(203, 213, 225)),
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 0, 0, 6)
            });
            var logoPickerGrid = new Grid();
            logoPickerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            logoPickerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Read-only, so the path can come only from the browse dialog. The handler still
            // checks File.Exists, because the file can be moved or deleted after it was chosen.
            var txtLogoPath = new TextBox
            {
                Height = 36,
                IsReadOnly = true,
                VerticalContentAlignment = VerticalAlignment.Center,
                Padding = new Thickness(8, 0, 8, 0),
                Margin = new Thickness(0, 0, 8, 0)
            };
            var btnLogoBrowse = new Button
            {
                Content = " Gözat... ",
                Height = 36,
                Width = 90
            };
            btnLogoBrowse.Click += (s, e) =>
            {
                var dlg = new OpenFileDialog { Filter = "Görsel Dosyaları|*.png;*.jpg;*.jpeg", Title = "Logo Görselini Seçin" };
                if (dlg.ShowDialog() == true)
                {
                    txtLogoPath.Text = dlg.FileName;
                }
            };
            Grid.SetColumn(txtLogoPath, 0);
            logoPickerGrid.Children.Add(txtLogoPath);
            Grid.SetColumn(btnLogoBrowse, 1);
            logoPickerGrid.Children.Add(btnLogoBrowse);
            logoLayout.Children.Add(logoPickerGrid);
            logoLayout.Margin = new Thickness(0, 0, 0, 16);
            cardStack.Children.Add(logoLayout);

            // Switch layout
            comboType.SelectionChanged += (s, e) =>
            {
                // Only one input panel is visible at a time; the hidden panel keeps its values but
                // the handler ignores them.
                if (comboType.SelectedIndex == 0)
                {
                    txtTextLayout.Visibility = Visibility.Visible;
                    logoLayout.Visibility = Visibility.Collapsed;
                }
                else
                {
                    txtTextLayout.Visibility = Visibility.Collapsed;
                    logoLayout.Visibility = Visibility.Visible;
                }
            };

            // Position
            cardStack.Children.Add(new TextBlock
            {
                Text = "Filigran Konumu Yerleşimi",
                Foreground = new SolidColorBrush(Color.FromRgb(203, 213, 225)),
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 0, 0, 6)
            });

            var comboPos = new ComboBox
            {
                Height = 36,
                Margin = new Thickness(0, 0, 0, 16)
            };
            comboPos.Items.Add("Orta (Center)");
            comboPos.Items.Add("Sağ Alt (Tavsiye Edilen)");
            comboPos.Items.Add("Sol Alt");
            comboPos.Items.Add("Sağ Üst");
            comboPos.Items.Add("Sol Üst");
            // Index 1 preselects the bottom-right item. The handler matches positions by
            // substring, so this item's extra wording still maps to bottom-right.
            comboPos.SelectedIndex = 1;
            cardStack.Children.Add(comboPos);

            // Transparency
            var txtOpacity = new TextBlock
            {
                Text = "Filigran Şeffaflık Oranı: %40",
                Foreground = new SolidColorBrush(Color.FromRgb(203, 213, 225)),
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 0, 0, 6)
            };
            cardStack.Children.Add(txtOpacity);
            // Value / 100 becomes an opacity fraction from 0.1 to 1.0; the slider has no zero, so
            // the watermark never becomes fully invisible.
            var opacitySlider = new Slider
            {
                Minimum = 10, Maximum = 100, Value = 40, TickFrequency = 10, IsSnapToTickEnabled = true,
                Margin = new Thickness(0, 0, 0, 16)
            };
            opacitySlider.ValueChanged += (s, e) =>
            {
                txtOpacity.Text = $"Filigran Şeffaflık Oranı: %{opacitySlider.Value}";
            };
            cardStack.Children.Add(opacitySlider);

            // Output folder
            cardStack.Children.Add(new TextBlock
            {
                Text = "Kaydedilecek Konum (Boş bırakılırsa kaynak dizine kaydedilir)",
                Foreground = new SolidColorBrush(Color.FromRgb(203, 213, 225)),
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 0, 0, 6)
            });
            var txtOutFolder = new TextBox { Text = ConvertSettings.OutputDirectory };
            cardStack.Children.Add(CreateFolderPicker(txtOutFolder));

            var progress = new ProgressBar
            {
                Minimum = 0, Maximum = 100, Value = 0, Height = 10,
                Margin = new Thickness(0, 16, 0, 10),
                Visibility = Visibility.Collapsed
            };
            cardStack.Children.Add(progress);

            panel.Children.Add(card);

            window.AddStyledButton(panel, "Filigran Ekle", async (s, e) =>
            {
                if (list.Items.Count == 0)
                {
                    MessageBox.Show("Lütfen filigran eklenecek görselleri ekleyin.", "Melrerex – Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                bool isText = comboType.SelectedIndex == 0;
                string watermarkTxt = txtWatermark.Text.Trim();
                string logoPath = txtLogoPath.Text.Trim();
                // The fallback text also contains "Sağ Alt", so a missing selection maps to
                // bottom-right like the default item.
                string pos = comboPos.SelectedItem?.ToString() ?? "Sağ Alt";
                // For example, 40 → 0.4. This factor sets the text colour's alpha and multiplies
                // the logo's alpha channel.
                double opacity = opacitySlider.Value / 100.0;
                int fontSize = (int)fontSlider.Value;
                string customFolder = txtOutFolder.Text.Trim();

                // Each check applies only to the selected type: an empty text box does not block a
                // logo run, and a missing logo does not block a text run.
                if (isText && string.IsNullOrWhiteSpace(watermarkTxt))
                {
                    MessageBox.Show("Lütfen eklenecek metni boş bırakmayın.", "Melrerex – Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (!isText && (string.IsNullOrWhiteSpace(logoPath) || !File.Exists(logoPath)))
                {
                    MessageBox.Show("Lütfen geçerli bir filigran logo dosyası seçin.", "Melrerex – Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                window.SetStatusText("Görsellere filigran ekleniyor...");
                progress.Visibility = Visibility.Visible;
                progress.Value = 0;

                var files = list.Items.Cast<string>().ToList();
                int total = files.Count;
                int successCount = 0;

                await System.Threading.Tasks.Task.Run(() =>
                {
                    for (int i = 0; i < total; i++)
                    {
                        var file = files[i];
                        try
                        {
                            string outPath = string.IsNullOrWhiteSpace(customFolder)
                                ? GetTargetOutputFolder(file)
                                : customFolder;

                            Directory.CreateDirectory(outPath);

                            string outName = Path.GetFileNameWithoutExtension(file) + "_watermark" + Path.GetExtension(file);
                            string dest = Path.Combine(outPath, outName);

                            using (var image = new MagickImage(file))
                            {
                                // Uses substring tests so items with extra words still match.
                                // "Orta (Center)" contains none of the four corner phrases and
                                // falls to the Center arm.
                                Gravity gravity = pos switch
                                {
                                    var p when p.Contains("Sol Üst") => Gravity.Northwest,
                                    var p when p.Contains("Sağ Üst") => Gravity.Northeast,
                                    var p when p.Contains("Sol Alt") => Gravity.Southwest,
                                    var p when p.Contains("Sağ Alt") => Gravity.Southeast,
                                    _ => Gravity.Center
                                };

                                if (isText)
                                {
                                    // Font, point size and fill are set on the image's drawing
                                    // settings before Annotate, which reads them for this one text
                                    // draw.
                                    image.Settings.Font = "Arial";
                                    image.Settings.FontPointsize = fontSize;
                                    // White with alpha from opacity, e.g. 0.4 × 255 = 102 after
                                    // the byte cast, so the text is drawn partly transparent.
                                    var color = new MagickColor(255, 255, 255, (byte)(opacity * 255));
                                    image.Settings.FillColor = color;
                                    image.Annotate(watermarkTxt, gravity);
                                }
                                else
                                {
                                    using (var logo = new MagickImage(logoPath))
                                    {
                                        // Resize logo to 18% of base image width if too big
                                        double maxLogoWidth = image.Width * 0.18;
                                        // Only a logo wider than 18% of the base image is scaled
                                        // down; a smaller logo is placed at its own size. For
                                        // example, a 2000-px-wide base gives a 360-px limit.
                                        if (logo.Width > maxLogoWidth)
                                        {
                                            // Height is scaled by the same ratio as width. For
                                            // example, an 800×400 logo on a 2000-px base gives
                                            // ratio 0.45 and a target of 360×180.
                                            double ratio = maxLogoWidth / logo.Width;
                                            double newH = logo.Height * ratio;
                                            logo.Resize((uint)maxLogoWidth, (uint)newH);
                                        }
                                        // Setting the alpha channel first makes sure one exists,
                                        // so a logo with no transparency (such as a JPG) has an
                                        // alpha channel for the multiply below to act on.
                                        logo.Alpha(AlphaOption.Set);
                                        // Multiplying alpha by the opacity fades every pixel
                                        // equally: fully opaque pixels at 0.4 end up at 40% alpha,
                                        // and pixels that were already transparent stay
                                        // transparent.
                                        logo.Evaluate(Channels.Alpha, EvaluateOperator.Multiply, opacity);
                                        // Over blends the faded logo onto the base at the chosen
                                        // gravity corner or centre; only the base image is
                                        // written, and the logo is disposed when its using block
                                        // ends.
                                        image.Composite(logo, gravity, CompositeOperator.Over);
                                    }
                                }

                                image.Write(dest);
                            }

                            if (ConvertSettings.PreserveDate)
                            {
                                File.SetCreationTime(dest, File.GetCreationTime(file));
                                File.SetLastWriteTime(dest, File.GetLastWriteTime(file));
                            }

                            successCount++;
                            window.Dispatcher.Invoke(() =>
                            {
                                window.Log($"Filigran eklendi: {Path.GetFileName(file)}");
                                var table = window.GetTable("history");
                                var row = table.NewRow();
                                row["_id"] = Guid.NewGuid().ToString("N");
                                row["_created"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                                row["_updated"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                                row["DosyaAdi"] = Path.GetFileName(file);
                                row["KaynakFormat"] = Path.GetExtension(file).TrimStart('.').ToUpperInvariant();
                                row["HedefFormat"] = Path.GetExtension(file).TrimStart('.').ToUpperInvariant();
                                row["Islem"] = "Filigran Ekleme";
                                // No size difference is recorded for watermarking, so a fixed
                                // placeholder goes into the column.
                                row["BoyutFark"] = "N/A";
                                row["Durum"] = "Başarılı";
                                table.Rows.Add(row);
                            });
                        }
                        catch (Exception ex)
                        {
                            window.Dispatcher.Invoke(() =>
                            {
                                window.Log($"Hata ({Path.GetFileName(file)}): {ex.Message}");
                            });
                        }

                        int currentProgress = (int)(((double)(i + 1) / total) * 100);
                        window.Dispatcher.Invoke(() => progress.Value = currentProgress);
                    }
                });

                window.Save();
                progress.Visibility = Visibility.Collapsed;
                window.SetStatusText("Filigran ekleme işlemi tamamlandı.");
                MessageBox.Show($"{successCount} adet görsel başarıyla filigranlandı!", "Melrerex – Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
            });
        }

        /// <summary>
        /// Works in one of two modes on the listed files: merge every file in list order into one
        /// multi-page PDF, or turn the pages of the first listed file into numbered PNGs. Unlike
        /// the other views, the whole operation sits in one try block, so any failure stops it.
        /// Progress shows only a start value and, on success, a final value.
        /// </summary>
        private static void BuildPdfView(StackPanel panel, DetailedMelrerexWindow window)
        {
            panel.Children.Clear();

            var card = CreateGlassCard();
            var cardStack = new StackPanel();
            card.Child = cardStack;

            cardStack.Children.Add(new TextBlock
            {
                Text = "Görselleri PDF'e Dönüştür / PDF'ten Görsel Çıkar",
                FontSize = 18,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                Margin = new Thickness(0, 0, 0, 6)
            });

            cardStack.Children.Add(new TextBlock
            {
                Text = "Birden fazla görsel dosyasını tek tıkla sıralı bir PDF dosyasına birleştirin veya çok sayfalı PDF belgelerinin sayfalarını görsel imajlar haline getirin.",
                Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)),
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 16)
            });

            var list = new ListBox();
            cardStack.Children.Add(CreateDragDropArea(list));
            cardStack.Children.Add(CreateFileListControl(list));

            cardStack.Children.Add(new TextBlock
            {
                Text = "Gerçekleştirilecek İşlem Tipi *",
                Foreground = new SolidColorBrush(Color.FromRgb(203, 213, 225)),
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 0, 0, 6)
            });

            // Index 0 is merge and index 1 is extract; the handler and the panel switch below both
            // test the index.
            var comboMode = new ComboBox
            {
                Height = 36,
                Margin = new Thickness(0, 0, 0, 16)
            };
            comboMode.Items.Add("Görselleri Tek Bir PDF Dosyasında Birleştir");
            comboMode.Items.Add("PDF Belgesinin Sayfalarını Görsel (PNG) Olarak Çıkar");
            comboMode.SelectedIndex = 0;
            cardStack.Children.Add(comboMode);

            // File save path container
            var filePanel = new StackPanel();
            filePanel.Children.Add(new TextBlock
            {
                Text = "Çıktı PDF Dosya Konumu *",
                Foreground = new SolidColorBrush(Color.FromRgb(203, 213, 225)),
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 0, 0, 6)
            });
            var pdfOutGrid = new Grid();
            pdfOutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            pdfOutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var txtPdfOutFile = new TextBox
            {
                Height = 36,
                VerticalContentAlignment = VerticalAlignment.Center,
                Padding = new Thickness(8, 0, 8, 0),
                Margin = new Thickness(0, 0, 8, 0)
            };
            var btnPdfBrowse = new Button
            {
                Content = " Kaydet... ",
                Height = 36,
                Width = 90
            };
            btnPdfBrowse.Click += (s, e) =>
            {
                var dlg = new SaveFileDialog { Filter = "PDF Belgesi|*.pdf", Title = "Oluşturulacak PDF Dosya İsmini Seçin" };
                if (dlg.ShowDialog() == true)
                {
                    txtPdfOutFile.Text = dlg.FileName;
                }
            };
            Grid.SetColumn(txtPdfOutFile, 0);
            pdfOutGrid.Children.Add(txtPdfOutFile);
            Grid.SetColumn(btnPdfBrowse, 1);
            pdfOutGrid.Children.Add(btnPdfBrowse);
            filePanel.Children.Add(pdfOutGrid);
            filePanel.Margin = new Thickness(0, 0, 0, 16);
            cardStack.Children.Add(filePanel);

            // Directory save container
            var dirPanel = new StackPanel { Visibility = Visibility.Collapsed };
            dirPanel.Children.Add(new TextBlock
            {
                Text = "Sayfaların Çıkarılacağı Hedef Klasör *",
                Foreground = new SolidColorBrush(Color.FromRgb(203, 213, 225)),
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 0, 0, 6)
            });
            // Used only in extract mode, and its blank value is rejected there, so
            // GetTargetOutputFolder's fallback is not used by this view.
            var txtOutFolder = new TextBox { Text = ConvertSettings.OutputDirectory };
            dirPanel.Children.Add(CreateFolderPicker(txtOutFolder));
            dirPanel.Margin = new Thickness(0, 0, 0, 16);
            cardStack.Children.Add(dirPanel);

            // Mode switcher
            comboMode.SelectionChanged += (s, e) =>
            {
                // Shows the save-file row for merge and the folder row for extract. The handler
                // validates only the one that matches the mode.
                if (comboMode.SelectedIndex == 0)
                {
                    filePanel.Visibility = Visibility.Visible;
                    dirPanel.Visibility = Visibility.Collapsed;
                }
                else
                {
                    filePanel.Visibility = Visibility.Collapsed;
                    dirPanel.Visibility = Visibility.Visible;
                }
            };

            var progress = new ProgressBar
            {
                Minimum = 0, Maximum = 100, Value = 0, Height = 10,
                Margin = new Thickness(0, 16, 0, 10),
                Visibility = Visibility.Collapsed
            };
            cardStack.Children.Add(progress);

            panel.Children.Add(card);

            window.AddStyledButton(panel, "İşlemi Başlat", async (s, e) =>
            {
                if (list.Items.Count == 0)
                {
                    MessageBox.Show("Lütfen işlem yapılacak görselleri veya PDF dosyasını ekleyin.", "Melrerex – Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                bool isMerge = comboMode.SelectedIndex == 0;
                string pdfOut = txtPdfOutFile.Text.Trim();
                string destFolder = txtOutFolder.Text.Trim();

                if (isMerge && string.IsNullOrWhiteSpace(pdfOut))
                {
                    MessageBox.Show("Lütfen oluşturulacak PDF çıktı dosya adını belirleyin.", "Melrerex – Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (!isMerge && string.IsNullOrWhiteSpace(destFolder))
                {
                    MessageBox.Show("Lütfen sayfaların çıkarılacağı hedef klasörü seçin.", "Melrerex – Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                window.SetStatusText("PDF işlemleri yapılıyor...");
                progress.Visibility = Visibility.Visible;
                // Set to 25 before the work starts, to show that it has begun; there are no
                // per-file steps, and success sets 100 from inside the worker.
                progress.Value = 25;

                // The snapshot keeps list order, which becomes the page order of a merged PDF.
                var files = list.Items.Cast<string>().ToList();
                await System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        if (isMerge)
                        {
                            // Creates the PDF's parent folder if it is missing; the save dialog
                            // normally returns a full path, so the parent is known.
                            Directory.CreateDirectory(Path.GetDirectoryName(pdfOut)!);
                            // The using declaration disposes the collection when this branch's
                            // block ends, after Write and the dispatched history update have run.
                            using var images = new MagickImageCollection();
                            foreach (var file in files)
                            {
                                // Every listed file is read in full before anything is written, so
                                // one unreadable file stops the merge and no PDF is written.
                                images.Add(new MagickImage(file));
                            }
                            // ImageMagick chooses the PDF writer from the ".pdf" extension of the
                            // path; each image becomes one page in list order.
                            images.Write(pdfOut);

                            window.Dispatcher.Invoke(() =>
                            {
                                window.Log($"PDF Oluşturuldu: {Path.GetFileName(pdfOut)} ({files.Count} sayfa)");
                                var table = window.GetTable("history");
                                var row = table.NewRow();
                                row["_id"] = Guid.NewGuid().ToString("N");
                                row["_created"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                                row["_updated"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                                row["DosyaAdi"] = Path.GetFileName(pdfOut);
                                row["KaynakFormat"] = "Görseller";
                                row["HedefFormat"] = "PDF";
                                row["Islem"] = "Görsellerden PDF Derleme";
                                // In merge mode the size column holds only the new PDF's size,
                                // e.g. 1536000 bytes → 1500.0 KB, because there is no single
                                // source size to compare.
                                row["BoyutFark"] = $"{(new FileInfo(pdfOut).Length / 1024.0):0.0} KB";
                                row["Durum"] = "Başarılı";
                                table.Rows.Add(row);
                            });
                        }
                        else
                        {
                            // Extract mode reads only the first listed file; any other entries are
                            // ignored.
                            string pdfPath = files[0];
                            // A first file without a ".pdf" extension throws here, which sends
                            // control to the shared catch that logs and shows the message.
                            if (Path.GetExtension(pdfPath).ToLower() != ".pdf")
                            {
                                throw new Exception("Seçilen kaynak dosya geçerli bir PDF belgesi değil.");
                            }

                            Directory.CreateDirectory(destFolder);

                            using var images = new MagickImageCollection();
                            // Density 150 sets the resolution at which pages are rendered to
                            // pixels. A higher value gives larger, sharper PNGs, so it sets the
                            // size of each extracted page image.
                            images.Read(pdfPath, new MagickReadSettings { Density = new Density(150) });

                            for (int i = 0; i < images.Count; i++)
                            {
                                var image = images[i];
                                image.Format = MagickFormat.Png;
                                // Pages are numbered from 1, e.g. "report.pdf" becomes
                                // report_sayfa_1.png, report_sayfa_2.png, and so on, in the chosen
                                // folder; an existing file with the same name is written over.
                                string outPath = Path.Combine(destFolder, $"{Path.GetFileNameWithoutExtension(pdfPath)}_sayfa_{i + 1}.png");
                                image.Write(outPath);

                                window.Dispatcher.Invoke(() => window.Log($"PDF Sayfası Çıkarıldı: {Path.GetFileName(outPath)}"));
                            }

                            // Dispatcher.Invoke is synchronous, so images.Count is read while the
                            // collection is still alive inside this using scope.
                            window.Dispatcher.Invoke(() =>
                            {
                                var table = window.GetTable("history");
                                var row = table.NewRow();
                                row["_id"] = Guid.NewGuid().ToString("N");
                                row["_created"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                                row["_updated"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                                row["DosyaAdi"] = Path.GetFileName(pdfPath);
                                row["KaynakFormat"] = "PDF";
                                row["HedefFormat"] = "PNG Görselleri";
                                row["Islem"] = "PDF Sayfalarını Çıkarma";
                                row["BoyutFark"] = $"{images.Count} adet görsel";
                                row["Durum"] = "Başarılı";
                                table.Rows.Add(row);
                            });
                        }
                        // Reached only when no exception was thrown in either mode, so the success
                        // message and the 100 value appear only for a completed operation.
                        window.Dispatcher.Invoke(() =>
                        {
                            progress.Value = 100;
                            MessageBox.Show("İşlem başarıyla tamamlandı!", "Melrerex – Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
                        });
                    }
                    catch (Exception ex)
                    {
                        // Any failure in either mode comes here: the message is logged and shown,
                        // and history gets no row for this run.
                        window.Dispatcher.Invoke(() =>
                        {
                            window.Log("PDF Hatası: " + ex.Message);
                            MessageBox.Show("Bir hata oluştu. PDF okuma işlemleri Ghostscript gerektirebilir:\n" + ex.Message, "Melrerex – Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                        });
                    }
                });

                // Runs after success or failure alike, and hides the bar, which had stayed at 25
                // if the operation failed.
                window.Save();
                progress.Visibility = Visibility.Collapsed;
                window.SetStatusText("PDF işlemi tamamlandı.");
            });
        }

        /// <summary>
        /// Removes metadata from each listed file and writes it with a "_secured" suffix, either by
        /// dropping the whole exif, iptc and xmp profiles or by deleting chosen EXIF tags. The
        /// three checkboxes are wired so that "all" and the two targeted options turn each other
        /// off when checked.
        /// </summary>
        private static void BuildExifView(StackPanel panel, DetailedMelrerexWindow window)
        {
            panel.Children.Clear();

            var card = CreateGlassCard();
            var cardStack = new StackPanel();
            card.Child = cardStack;

            cardStack.Children.Add(new TextBlock
            {
                Text = "Görsel EXIF Verilerini Temizleyin (Gizlilik Koruyucu)",
                FontSize = 18,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                Margin = new Thickness(0, 0, 0, 6)
            });

            cardStack.Children.Add(new TextBlock
            {
                Text = "Fotoğrafların içine gömülü olan hassas GPS konum verileri, kamera marka/modeli, çekim tarihi gibi meta verileri temizleyerek internette güvenli paylaşım yapın.",
                Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)),
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 16)
            });

            var list = new ListBox();
            cardStack.Children.Add(CreateDragDropArea(list));
            cardStack.Children.Add(CreateFileListControl(list));

            // Options
            cardStack.Children.Add(new TextBlock
            {
                Text = "Gizlilik ve Temizlik Seçenekleri",
                Foreground = new SolidColorBrush(Color.FromRgb(203, 213, 225)),
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 0, 0, 6)
            });

            var cbLocation = new CheckBox
            {
                Content = "Sadece Coğrafi Konum (GPS) Bilgisini Sil",
                IsChecked = false,
                Foreground = Brushes.White,
                Margin = new Thickness(0, 0, 0, 6)
            };
            var cbCamera = new CheckBox
            {
                Content = "Sadece Kamera ve Çekim Cihazı Bilgilerini Sil",
                IsChecked = false,
                Foreground = Brushes.White,
                Margin = new Thickness(0, 0, 0, 6)
            };
            var cbAll = new CheckBox
            {
                Content = "Tüm EXIF/Metadata Profil Bilgilerini Komple Temizle (Tavsiye Edilen)",
                IsChecked = true,
                Foreground = Brushes.White,
                Margin = new Thickness(0, 0, 0, 16)
            };
            cardStack.Children.Add(cbLocation);
            cardStack.Children.Add(cbCamera);
            cardStack.Children.Add(cbAll);

            // Checking "all" clears both targeted boxes, and checking either targeted box clears
            // "all". Unchecking does not check anything back on, so all three can end up
            // unchecked.
            cbAll.Checked += (s, e) =>
            {
                cbLocation.IsChecked = false;
                cbCamera.IsChecked = false;
            };
            cbLocation.Checked += (s, e) => cbAll.IsChecked = false;
            cbCamera.Checked += (s, e) => cbAll.IsChecked = false;

            // Output
            cardStack.Children.Add(new TextBlock
            {
                Text = "Kaydedilecek Konum (Boş bırakılırsa kaynak dizine kaydedilir)",
                Foreground = new SolidColorBrush(Color.FromRgb(203, 213, 225)),
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 0, 0, 6)
            });
            var txtOutFolder = new TextBox { Text = ConvertSettings.OutputDirectory };
            cardStack.Children.Add(CreateFolderPicker(txtOutFolder));

            var progress = new ProgressBar
            {
                Minimum = 0, Maximum = 100, Value = 0, Height = 10,
                Margin = new Thickness(0, 16, 0, 10),
                Visibility = Visibility.Collapsed
            };
            cardStack.Children.Add(progress);

            panel.Children.Add(card);

            window.AddStyledButton(panel, "EXIF Verilerini Temizle", async (s, e) =>
            {
                if (list.Items.Count == 0)
                {
                    MessageBox.Show("Lütfen meta verisi temizlenecek görselleri ekleyin.", "Melrerex – Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // With all three unchecked, removeAll is false and no tags are selected. The EXIF
                // branch then sets the profile back unchanged and the file is still rewritten with
                // the suffix.
                bool removeAll = cbAll.IsChecked == true;
                bool removeGps = cbLocation.IsChecked == true;
                bool removeCam = cbCamera.IsChecked == true;
                string customFolder = txtOutFolder.Text.Trim();

                window.SetStatusText("Meta veriler temizleniyor...");
                progress.Visibility = Visibility.Visible;
                progress.Value = 0;

                var files = list.Items.Cast<string>().ToList();
                int total = files.Count;
                int successCount = 0;

                await System.Threading.Tasks.Task.Run(() =>
                {
                    for (int i = 0; i < total; i++)
                    {
                        var file = files[i];
                        try
                        {
                            string outPath = string.IsNullOrWhiteSpace(customFolder)
                                ? GetTargetOutputFolder(file)
                                : customFolder;

                            Directory.CreateDirectory(outPath);

                            string outName = Path.GetFileNameWithoutExtension(file) + "_secured" + Path.GetExtension(file);
                            string dest = Path.Combine(outPath, outName);

                            using (var image = new MagickImage(file))
                            {
                                // Full removal drops whole profiles by name, so besides EXIF this
                                // also discards IPTC and XMP data, matching the compress view's
                                // strip option.
                                if (removeAll)
                                {
                                    image.RemoveProfile("exif");
                                    image.RemoveProfile("iptc");
                                    image.RemoveProfile("xmp");
                                }
                                else
                                {
                                    // The targeted path edits only the EXIF profile; IPTC and XMP
                                    // are left as they are.
                                    var exif = image.GetExifProfile();
                                    // An image with no EXIF profile gets none, so the targeted
                                    // options have nothing to remove and the image is written as
                                    // read.
                                    if (exif != null)
                                    {
                                        if (removeGps)
                                        {
                                            // GPS removal deletes latitude, longitude and altitude
                                            // together with their reference tags; other GPS tags
                                            // in the profile are not in this list and stay.
                                            exif.RemoveValue(ExifTag.GPSLatitudeRef);
                                            exif.RemoveValue(ExifTag.GPSLatitude);
                                            exif.RemoveValue(ExifTag.GPSLongitudeRef);
                                            exif.RemoveValue(ExifTag.GPSLongitude);
                                            exif.RemoveValue(ExifTag.GPSAltitudeRef);
                                            exif.RemoveValue(ExifTag.GPSAltitude);
                                        }
                                        if (removeCam)
                                        {
                                            exif.RemoveValue(ExifTag.Make);
                                            exif.RemoveValue(ExifTag.Model);
                                            exif.RemoveValue(ExifTag.Software);
                                        }
                                        // The edited profile is written back onto the image,
                                        // because the removals change only the profile object, not
                                        // the image's stored profile.
                                        image.SetProfile(exif);
                                    }
                                }
                                image.Write(dest);
                            }

                            if (ConvertSettings.PreserveDate)
                            {
                                File.SetCreationTime(dest, File.GetCreationTime(file));
                                File.SetLastWriteTime(dest, File.GetLastWriteTime(file));
                            }

                            successCount++;
                            window.Dispatcher.Invoke(() =>
                            {
                                window.Log($"Meta Veri Temizlendi: {Path.GetFileName(file)}");
                                var table = window.GetTable("history");
                                var row = table.NewRow();
                                row["_id"] = Guid.NewGuid().ToString("N");
                                row["_created"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                                row["_updated"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                                row["DosyaAdi"] = Path.GetFileName(file);
                                row["KaynakFormat"] = Path.GetExtension(file).TrimStart('.').ToUpperInvariant();
                                row["HedefFormat"] = Path.GetExtension(file).TrimStart('.').ToUpperInvariant();
                                row["Islem"] = "EXIF Temizleme";
                                row["BoyutFark"] = "N/A";
                                // The status column records a different word here than the other
                                // views' success text.
                                row["Durum"] = "Gizlendi";
                                table.Rows.Add(row);
                            });
                        }
                        catch (Exception ex)
                        {
                            window.Dispatcher.Invoke(() =>
                            {
                                window.Log($"Hata ({Path.GetFileName(file)}): {ex.Message}");
                            });
                        }

                        int currentProgress = (int)(((double)(i + 1) / total) * 100);
                        window.Dispatcher.Invoke(() => progress.Value = currentProgress);
                    }
                });

                window.Save();
                progress.Visibility = Visibility.Collapsed;
                window.SetStatusText("Meta veri temizleme işlemi tamamlandı.");
                MessageBox.Show($"{successCount} adet görsel başarıyla güvenli hale getirildi!", "Melrerex – Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
            });
        }

        /// <summary>
        /// Edits the shared ConvertSettings directly from control events, so each change takes
        /// effect the moment the control changes. Unlike the working views, it adds no history rows
        /// and does not call window.Save. Quality and folder updates reach other views through the
        /// static properties.
        /// </summary>
        private static void BuildSettingsView(StackPanel panel, DetailedMelrerexWindow window)
        {
            panel.Children.Clear();

            var card = CreateGlassCard();
            var cardStack = new StackPanel();
            card.Child = cardStack;

            cardStack.Children.Add(new TextBlock
            {
                Text = "Uygulama Yapılandırma Ayarları",
                FontSize = 18,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                Margin = new Thickness(0, 0, 0, 6)
            });

            cardStack.Children.Add(new TextBlock
            {
                Text = "Sıkıştırma ve dönüştürme işlemleri sırasında kullanılacak varsayılan davranışları düzenleyin.",
                Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)),
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 16)
            });

            // Quality
            var txtQuality = new TextBlock
            {
                Text = $"Varsayılan Dönüştürme Kalite Seviyesi: %{ConvertSettings.DefaultQuality}",
                Foreground = new SolidColorBrush(Color.FromRgb(203, 213, 225)),
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 0, 0, 6)
            };
            cardStack.Children.Add(txtQuality);
            // Value is set in the initializer before the ValueChanged handler is attached, so
            // building the view does not write DefaultQuality back.
            var qualitySlider = new Slider
            {
                Minimum = 30, Maximum = 100, Value = ConvertSettings.DefaultQuality, TickFrequency = 5, IsSnapToTickEnabled = true,
                Margin = new Thickness(0, 0, 0, 16)
            };
            // Each snapped step updates the global quality at once, e.g. moving to 75 makes the
            // next conversion use quality 75.
            qualitySlider.ValueChanged += (s, e) =>
            {
                ConvertSettings.DefaultQuality = (int)qualitySlider.Value;
                txtQuality.Text = $"Varsayılan Dönüştürme Kalite Seviyesi: %{ConvertSettings.DefaultQuality}";
            };
            cardStack.Children.Add(qualitySlider);

            // Preserve Date Time
            var preserveDateChk = new CheckBox
            {
                Content = "Dönüştürülen Görsellerin Orijinal Oluşturulma/Düzenleme Tarihlerini Koru",
                IsChecked = ConvertSettings.PreserveDate,
                Foreground = Brushes.White,
                Margin = new Thickness(0, 0, 0, 16)
            };
            // Handlers are attached after IsChecked is initialised, so the start-up value fires no
            // event; after that, each toggle writes the static flag.
            preserveDateChk.Checked += (s, e) => ConvertSettings.PreserveDate = true;
            preserveDateChk.Unchecked += (s, e) => ConvertSettings.PreserveDate = false;
            cardStack.Children.Add(preserveDateChk);

            // Default Output folder
            cardStack.Children.Add(new TextBlock
            {
                Text = "Küresel Varsayılan Çıktı Klasörü (Ayarlanırsa tüm modüller buraya kaydeder)",
                Foreground = new SolidColorBrush(Color.FromRgb(203, 213, 225)),
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 0, 0, 6)
            });
            var txtFolder = new TextBox { Text = ConvertSettings.OutputDirectory };
            // TextChanged fires on every keystroke and when the folder picker sets Text, so
            // OutputDirectory follows the box (trimmed) continuously. Clearing it restores the
            // source-directory fallback in GetTargetOutputFolder.
            txtFolder.TextChanged += (s, e) => ConvertSettings.OutputDirectory = txtFolder.Text.Trim();
            cardStack.Children.Add(CreateFolderPicker(txtFolder));

            panel.Children.Add(card);
            // The button does not apply anything itself: by this point the settings were already
            // written by the control events above, and it only logs and confirms.
            window.AddStyledButton(panel, "Ayarları Kaydet", (s, e) =>
            {
                window.Log("Varsayılan ayarlar güncellendi.");
                MessageBox.Show("Ayarlarınız başarıyla kaydedildi!", "Melrerex – Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
            });
        }
    }
}
