/*
 * Builds the photo conversion control's visual tree in code and keeps its elements in fields.
 * InitializeComponent creates a root grid with three rows: the profile buttons, the preview beside
 * the photo list, and the output settings. It then lays a dimming rectangle and a centred progress
 * panel over all three rows. The three preview modes share one grid cell, and only their
 * visibility tells them apart. Small helpers turn XAML-style size strings into row and column
 * definitions and give each child its own row or column in the order it was added.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Runtime.InteropServices;

namespace PhotoLite
{
    public partial class ctrlConvertPhoto
    {
        /// <summary>
        /// Explicit values fix the number each member casts to, so the numbers 0, 1 and 2 stay the
        /// same even if the members are reordered.
        /// </summary>
        private enum ViewType
        {
            Single = 0,
            Dual = 1,
            Split = 2
        }

        private enum ViewSize
        {
            Full = 0,
            Fill = 1,
            Fit = 2
        }

        /// <summary>
        /// With InterfaceIsIUnknown, the methods map to vtable slots in declaration order after the
        /// three IUnknown slots, so reordering or removing a member would send calls to the wrong
        /// slot.
        /// </summary>
        [ComImport]
        [Guid("B196B28F-BAB4-101A-B69C-00AA00341D07")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IClassFactory2
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstance([In, MarshalAs(UnmanagedType.Interface)] object unused, [In, MarshalAs(UnmanagedType.LPStruct)] Guid iid);

            void LockServer(int fLock);

            IntPtr GetLicInfo();
            [return: MarshalAs(UnmanagedType.BStr)]
            string RequestLicKey([In, MarshalAs(UnmanagedType.U4)] int reserved);

            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstanceLic(
                [In, MarshalAs(UnmanagedType.Interface)] object pUnkOuter,
                [In, MarshalAs(UnmanagedType.Interface)] object pUnkReserved,
                [In, MarshalAs(UnmanagedType.LPStruct)] Guid iid,
                [In, MarshalAs(UnmanagedType.BStr)] string bstrKey);
        }

        /// <summary>
        /// Flags lets members be combined with bitwise OR and tested with bitwise AND.
        /// </summary>
        [Flags()]
        private enum CLSCTX : uint
        {
            CLSCTX_INPROC_SERVER = 0x1,
            CLSCTX_INPROC_HANDLER = 0x2,
            CLSCTX_LOCAL_SERVER = 0x4,
            CLSCTX_INPROC_SERVER16 = 0x8,
            CLSCTX_REMOTE_SERVER = 0x10,
            CLSCTX_INPROC_HANDLER16 = 0x20,
            CLSCTX_RESERVED1 = 0x40,
            CLSCTX_RESERVED2 = 0x80,
            CLSCTX_RESERVED3 = 0x100,
            CLSCTX_RESERVED4 = 0x200,
            CLSCTX_NO_CODE_DOWNLOAD = 0x400,
            CLSCTX_RESERVED5 = 0x800,
            CLSCTX_NO_CUSTOM_MARSHAL = 0x1000,
            CLSCTX_ENABLE_CODE_DOWNLOAD = 0x2000,
            CLSCTX_NO_FAILURE_LOG = 0x4000,
            CLSCTX_DISABLE_AAA = 0x8000,
            CLSCTX_ENABLE_AAA = 0x10000,
            CLSCTX_FROM_DEFAULT_CONTEXT = 0x20000,
            /// <summary>
            /// The composites OR the flags above: CLSCTX_INPROC is 0x1 | 0x2 = 0x3, CLSCTX_SERVER
            /// is 0x1 | 0x4 | 0x10 = 0x15, and CLSCTX_ALL adds 0x2 to that for 0x17.
            /// </summary>
            CLSCTX_INPROC = (CLSCTX_INPROC_SERVER | CLSCTX_INPROC_HANDLER),
            CLSCTX_SERVER = (CLSCTX_INPROC_SERVER | CLSCTX_LOCAL_SERVER | CLSCTX_REMOTE_SERVER),
            CLSCTX_ALL = (CLSCTX_SERVER | CLSCTX_INPROC_HANDLER)
        }

        /// <summary>
        /// Each value is a tag number rather than a position, so casting a member to int gives the
        /// tag, e.g. Camera gives 0x0110, which is 272.
        /// </summary>
        private enum ExifData
        {
            GpsLatitude = 0x0002,  // latitude
            GpsLongitude = 0x0004,  // longitude
            Software = 0x0131,  // software
            DateTime = 0x0132,  // date and time of change
            Camera = 0x0110,  // camera model
        }

        #region Screen layout
        /// <summary>
        /// UserControl is set to this, and the fields below stay null until InitializeComponent
        /// assigns them.
        /// </summary>
        internal ctrlConvertPhoto UserControl;
        internal Grid LayoutRoot;
        internal StackPanel stackProfiles;
        internal Button btnProfile1;
        internal TextBlock txtProfile1;
        internal Button btnProfile2;
        internal TextBlock txtProfile2;
        internal Button btnProfile3;
        internal TextBlock txtProfile3;
        internal Button btnProfile4;
        internal TextBlock txtProfile4;
        internal Button btnProfile5;
        internal TextBlock txtProfile5;
        internal Button btnProfile6;
        internal TextBlock txtProfile6;
        internal Grid grid_PreviewAndList;
        internal Grid gridPreview;
        internal Grid grid_ViewSelection;
        internal TextBlock txtTabView;
        internal Button btnViewCompare;
        internal Button btnViewDual;
        internal Button btnViewSplit;
        internal Button btnToggleCompare;
        internal StackPanel stackBtnZoom;
        internal Button btnViewFitSize;
        internal Button btnViewFillSize;
        internal Button btnViewFullSize;
        internal StackPanel stackZoom;
        internal TextBlock txtTabViewSize;
        internal Grid gridCompareView;
        internal TextBlock txtCompareOriginal;
        internal TextBlock txtCompareEnhanced;
        internal ScrollViewer scrollSingleOriginal;
        internal Image imgSingleOriginal;
        internal ScrollViewer scrollSinglePreview;
        internal Image imgSinglePreview;
        internal TranslateTransform imageTransform;
        internal Grid gridDualView;
        internal Grid grid_Original;
        internal ScrollViewer scrollDualOriginal;
        internal Image imgDualOriginal;
        internal Button button_OpenFile;
        internal Grid grid_Preview;
        internal TextBlock txt_PreviewRight;
        internal TextBlock txt_OriginalRight;
        internal ScrollViewer scrollDualPreview;
        internal Grid grid_PreviewImgContainer;
        internal Image imgDualPreview;
        internal Image imgDualOriginal_Copy;
        internal Button button_SaveFile;
        internal Grid gridSplitView;
        internal ScrollViewer scrollSplitOriginal;
        internal Image imgSplitOriginal;
        internal ScrollViewer scrollSplitPreview;
        internal Image imgSplitPreview;
        internal Grid gridWorking;
        internal StackPanel stackEdit;
        internal Button btnEditRotateLeft;
        internal Button btnEditRotateRight;
        internal Button btnEditUseForAll;
        internal Button btnEditBack;
        internal Button btnEditNext;
        internal Grid stackSingleEnhance;
        internal CheckBox checkEnhanceSingle;
        internal DockPanel stackEnhanceSingle;
        internal CheckBox checkAutoColorSingle;
        internal Slider qualitySliderSingle;
        internal Grid gridListview;
        internal TextBlock txtTabList;
        internal Button btnOpenPhoto;
        internal Button btnOpenCamera;
        internal Button btnOpenFolder;
        internal CheckBox checkSubFolder;
        internal Button btnShowListView;
        internal Button btnShowImageView;
        internal ListView listViewPhoto;
        internal GridViewColumn lvCheckColumn;
        internal ListBox imgViewPhoto;
        internal TextBlock txtTabImageCount;
        internal Grid grid_OutputSettings;
        internal TextBlock txtTabOutput;
        internal TextBlock txtTabOutputSize;
        internal Button btnOpenPhoto_Copy;
        internal Button btnOpenPhoto_Copy1;
        internal Button btnOpenPhoto_Copy2;
        internal Button btnOpenPhoto_Copy3;
        internal Button btnOpenPhoto_Copy4;
        internal WrapPanel settingsPanel;
        internal StackPanel stackOutput;
        internal ComboBox comboOutput;
        internal StackPanel stackFormat;
        internal ComboBox comboFormat;
        internal StackPanel stackJpegQuality;
        internal Slider jpegQualitySlider;
        internal StackPanel stackDisplaySize;
        internal ComboBox comboSize;
        internal Button btnAddResolution;
        internal Button btnDelResolution;
        internal StackPanel stackScaling;
        internal ComboBox comboScaling;
        internal CheckBox checkChangeDisplaysize;
        internal StackPanel stackFitImage;
        internal RadioButton radioBlackBorder;
        internal RadioButton radioCutBorder;
        internal RadioButton radioStretchBorder;
        internal CheckBox checkEnhance;
        internal StackPanel stackEnhance;
        internal CheckBox checkAutoOptimize;
        internal Rectangle rectHideOptimize;
        internal TextBlock txtTabOptimize;
        internal Button btnStartPhotoConvert;
        internal Button btnTargetPath;
        internal TextBlock TextboxConvertPath;
        internal Rectangle rect_DisableGui;
        internal Border border_Convert;
        internal Grid gridConvert;
        internal TextBlock txtInfoFile;
        internal TextBlock txtInfoOutput;
        internal TextBlock txtInfoFormat;
        internal TextBlock txtInfoResolution;
        internal TextBlock txtInfoQuality;
        internal ProgressBar progConvertCurrent;
        internal ProgressBar progConvertAll;
        internal TextBlock txtConvertAll;
        internal TextBlock txtConvertStatus;
        internal Button btnOpenOutputPath;
        internal Button btnCancelConvert;
        internal Button btnConvertDone;
        internal CheckBox checkBoxShutdown;
        internal StackPanel stackManualEnhance;
        internal Slider qualitySlider;
        internal CheckBox checkAutoColor;

        /// <summary>
        /// Handlers are attached only after each element's initializer has run, so starting values
        /// such as a slider's 50 reach no ValueChanged handler. A grid's children must all be added
        /// before PlaceInRows or PlaceInColumns runs on it: grid_ViewSelection and gridListview
        /// each get seven columns, which is why both photo lists span 7. The view grids and
        /// gridWorking share row 1 of gridPreview and draw in Add order, so visibility decides
        /// which shows. rect_DisableGui and border_Convert are added after the three rows, so they
        /// lie above them.
        /// </summary>
        public void InitializeComponent()
        {
            UserControl = this;
            // The tree is built in code, so the names that FindName and the storyboards look up
            // are registered here.
            NameScope.SetNameScope(this, new NameScope());

            LayoutRoot = new Grid();
            AddRows(LayoutRoot, "Auto", "*", "Auto");
            this.Content = LayoutRoot;

            // Profiles
            stackProfiles = new StackPanel { Orientation = Orientation.Horizontal };
            LayoutRoot.Children.Add(stackProfiles);

            btnProfile1 = CreateProfileButton(out txtProfile1, btnProfile1_Click);
            btnProfile2 = CreateProfileButton(out txtProfile2, btnProfile2_Click);
            btnProfile3 = CreateProfileButton(out txtProfile3, btnProfile3_Click);
            btnProfile4 = CreateProfileButton(out txtProfile4, btnProfile4_Click);
            btnProfile5 = CreateProfileButton(out txtProfile5, btnProfile5_Click);
            btnProfile6 = CreateProfileButton(out txtProfile6, btnProfile6_Click);

            // Preview and list
            grid_PreviewAndList = new Grid();
            Grid.SetRow(grid_PreviewAndList, 1);
            LayoutRoot.Children.Add(grid_PreviewAndList);

            // The view row spans both columns; the edit row below puts the edit buttons beside
            // the single enhance controls.
            gridPreview = new Grid();
            AddRows(gridPreview, "Auto", "*", "Auto");
            AddColumns(gridPreview, "Auto", "*");
            gridPreview.SizeChanged += gridPreview_SizeChanged;
            RegisterName("gridPreview", gridPreview);
            grid_PreviewAndList.Children.Add(gridPreview);

            grid_ViewSelection = new Grid();
            Grid.SetColumnSpan(grid_ViewSelection, 2);
            gridPreview.Children.Add(grid_ViewSelection);

            txtTabView = new TextBlock();
            grid_ViewSelection.Children.Add(txtTabView);

            btnViewCompare = new Button { Content = "Single" };
            btnViewCompare.Click += btnViewCompare_Click;
            grid_ViewSelection.Children.Add(btnViewCompare);

            btnViewDual = new Button { Content = "Dual" };
            btnViewDual.Click += btnViewDual_Click;
            grid_ViewSelection.Children.Add(btnViewDual);

            btnViewSplit = new Button { Content = "Split" };
            btnViewSplit.Click += btnViewSplit_Click;
            grid_ViewSelection.Children.Add(btnViewSplit);

            btnToggleCompare = new Button { Content = "Hold to compare" };
            btnToggleCompare.PreviewMouseLeftButtonDown += btnViewCompare_PreviewMouseLeftButtonDown;
            btnToggleCompare.PreviewMouseLeftButtonUp += btnViewCompare_PreviewMouseLeftButtonUp;
            grid_ViewSelection.Children.Add(btnToggleCompare);

            stackBtnZoom = new StackPanel { Orientation = Orientation.Horizontal };
            grid_ViewSelection.Children.Add(stackBtnZoom);

            btnViewFitSize = new Button { Content = "Fit" };
            btnViewFitSize.Click += btnViewFitSize_Click;
            stackBtnZoom.Children.Add(btnViewFitSize);

            btnViewFillSize = new Button { Content = "Fill" };
            btnViewFillSize.Click += btnViewFillSize_Click;
            stackBtnZoom.Children.Add(btnViewFillSize);

            btnViewFullSize = new Button { Content = "Full" };
            btnViewFullSize.Click += btnViewFullSize_Click;
            stackBtnZoom.Children.Add(btnViewFullSize);

            stackZoom = new StackPanel();
            grid_ViewSelection.Children.Add(stackZoom);

            txtTabViewSize = new TextBlock();
            stackZoom.Children.Add(txtTabViewSize);
            PlaceInColumns(grid_ViewSelection, "Auto");

            // Single view
            gridCompareView = new Grid();
            AddRows(gridCompareView, "Auto", "*");
            Grid.SetRow(gridCompareView, 1);
            Grid.SetColumnSpan(gridCompareView, 2);
            gridPreview.Children.Add(gridCompareView);

            // The compare button switches the labels and the images; both start on the enhanced
            // one.
            txtCompareOriginal = new TextBlock { Text = "Original", Visibility = Visibility.Hidden };
            gridCompareView.Children.Add(txtCompareOriginal);

            txtCompareEnhanced = new TextBlock { Text = "Enhanced" };
            gridCompareView.Children.Add(txtCompareEnhanced);

            imgSingleOriginal = new Image { Visibility = Visibility.Hidden };
            imgSingleOriginal.MouseLeftButtonDown += imgSingleOriginal_MouseLeftButtonDown;
            imgSingleOriginal.MouseLeftButtonUp += imgSingleOriginal_MouseLeftButtonUp;
            imgSingleOriginal.MouseMove += imgSingleOriginal_MouseMove;
            scrollSingleOriginal = new ScrollViewer { Content = imgSingleOriginal };
            Grid.SetRow(scrollSingleOriginal, 1);
            gridCompareView.Children.Add(scrollSingleOriginal);

            imageTransform = new TranslateTransform();
            imgSinglePreview = new Image { RenderTransform = imageTransform };
            imgSinglePreview.MouseLeftButtonDown += imgSinglePreview_MouseLeftButtonDown;
            imgSinglePreview.MouseLeftButtonUp += imgSinglePreview_MouseLeftButtonUp;
            imgSinglePreview.MouseMove += imgSinglePreview_MouseMove;
            scrollSinglePreview = new ScrollViewer { Content = imgSinglePreview };
            Grid.SetRow(scrollSinglePreview, 1);
            gridCompareView.Children.Add(scrollSinglePreview);

            // Dual view
            gridDualView = new Grid();
            Grid.SetRow(gridDualView, 1);
            Grid.SetColumnSpan(gridDualView, 2);
            gridPreview.Children.Add(gridDualView);

            // Both halves keep a label row, so the two images line up.
            grid_Original = new Grid();
            AddRows(grid_Original, "20", "*", "Auto");
            gridDualView.Children.Add(grid_Original);

            imgDualOriginal = new Image();
            imgDualOriginal.MouseLeftButtonDown += imgDualOriginal_MouseLeftButtonDown;
            imgDualOriginal.MouseLeftButtonUp += imgDualOriginal_MouseLeftButtonUp;
            imgDualOriginal.MouseMove += imgDualOriginal_MouseMove;
            scrollDualOriginal = new ScrollViewer { Content = imgDualOriginal };
            Grid.SetRow(scrollDualOriginal, 1);
            grid_Original.Children.Add(scrollDualOriginal);

            button_OpenFile = new Button { Content = "Open photo" };
            Grid.SetRow(button_OpenFile, 2);
            button_OpenFile.Click += btnOpenPhoto_Click;
            grid_Original.Children.Add(button_OpenFile);

            grid_Preview = new Grid();
            AddRows(grid_Preview, "20", "*", "Auto");
            gridDualView.Children.Add(grid_Preview);
            PlaceInColumns(gridDualView, "*");

            txt_PreviewRight = new TextBlock { Text = "Enhanced" };
            grid_Preview.Children.Add(txt_PreviewRight);

            txt_OriginalRight = new TextBlock { Text = "Original", Visibility = Visibility.Hidden };
            grid_Preview.Children.Add(txt_OriginalRight);

            grid_PreviewImgContainer = new Grid();
            grid_PreviewImgContainer.MouseLeftButtonUp += grid_PreviewImgContainer_MouseLeftButtonUp;
            grid_PreviewImgContainer.PreviewMouseLeftButtonDown += grid_PreviewImgContainer_MouseLeftButtonDown;
            grid_PreviewImgContainer.PreviewMouseRightButtonDown += grid_PreviewImgContainer_MouseLeftButtonDown;
            grid_PreviewImgContainer.MouseRightButtonUp += grid_PreviewImgContainer_MouseLeftButtonUp;
            scrollDualPreview = new ScrollViewer { Content = grid_PreviewImgContainer };
            Grid.SetRow(scrollDualPreview, 1);
            grid_Preview.Children.Add(scrollDualPreview);

            imgDualPreview = new Image();
            imgDualPreview.MouseLeftButtonDown += imgDualPreview_MouseLeftButtonDown;
            imgDualPreview.MouseLeftButtonUp += imgDualPreview_MouseLeftButtonUp;
            imgDualPreview.MouseMove += imgDualPreview_MouseMove;
            grid_PreviewImgContainer.Children.Add(imgDualPreview);

            imgDualOriginal_Copy = new Image { Visibility = Visibility.Hidden };
            grid_PreviewImgContainer.Children.Add(imgDualOriginal_Copy);

            button_SaveFile = new Button { Content = "Save photo" };
            Grid.SetRow(button_SaveFile, 2);
            button_SaveFile.Click += btnStartCurrentPhotoConvert_Click;
            grid_Preview.Children.Add(button_SaveFile);

            // Split view
            gridSplitView = new Grid();
            Grid.SetRow(gridSplitView, 1);
            Grid.SetColumnSpan(gridSplitView, 2);
            gridPreview.Children.Add(gridSplitView);

            imgSplitOriginal = new Image();
            imgSplitOriginal.MouseLeftButtonDown += imgSplitOriginal_MouseLeftButtonDown;
            imgSplitOriginal.MouseLeftButtonUp += imgSplitOriginal_MouseLeftButtonUp;
            imgSplitOriginal.MouseMove += imgSplitOriginal_MouseMove;
            scrollSplitOriginal = new ScrollViewer { Content = imgSplitOriginal };
            gridSplitView.Children.Add(scrollSplitOriginal);

            imgSplitPreview = new Image();
            imgSplitPreview.MouseLeftButtonDown += imgSplitPreview_MouseLeftButtonDown;
            imgSplitPreview.MouseLeftButtonUp += imgSplitPreview_MouseLeftButtonUp;
            imgSplitPreview.MouseMove += imgSplitPreview_MouseMove;
            scrollSplitPreview = new ScrollViewer { Content = imgSplitPreview };
            gridSplitView.Children.Add(scrollSplitPreview);
            PlaceInRows(gridSplitView, "*");

            // Edit
            // gridWorking covers the views while a preview is computed.
            gridWorking = new Grid { Visibility = Visibility.Hidden, Background = new SolidColorBrush(Color.FromArgb(64, 0, 0, 0)) };
            Grid.SetRow(gridWorking, 1);
            Grid.SetColumnSpan(gridWorking, 2);
            gridPreview.Children.Add(gridWorking);

            stackEdit = new StackPanel { Orientation = Orientation.Horizontal };
            Grid.SetRow(stackEdit, 2);
            gridPreview.Children.Add(stackEdit);

            btnEditRotateLeft = new Button { Content = "Rotate left" };
            btnEditRotateLeft.Click += btnEditRotateLeft_Click;
            stackEdit.Children.Add(btnEditRotateLeft);

            btnEditRotateRight = new Button { Content = "Rotate right" };
            btnEditRotateRight.Click += btnEditRotateRight_Click;
            stackEdit.Children.Add(btnEditRotateRight);

            btnEditUseForAll = new Button { Content = "Use for all" };
            btnEditUseForAll.Click += btnEditUseForAll_Click;
            stackEdit.Children.Add(btnEditUseForAll);

            btnEditBack = new Button { Content = "Back" };
            btnEditBack.Click += btnEditBack_Click;
            stackEdit.Children.Add(btnEditBack);

            btnEditNext = new Button { Content = "Next" };
            btnEditNext.Click += btnEditNext_Click;
            stackEdit.Children.Add(btnEditNext);

            stackSingleEnhance = new Grid();
            AddColumns(stackSingleEnhance, "Auto", "*");
            Grid.SetRow(stackSingleEnhance, 2);
            Grid.SetColumn(stackSingleEnhance, 1);
            gridPreview.Children.Add(stackSingleEnhance);

            checkEnhanceSingle = new CheckBox { Content = "Enhance this photo" };
            checkEnhanceSingle.Checked += checkEnhanceSingle_Checked;
            checkEnhanceSingle.Unchecked += checkEnhanceSingle_Unchecked;
            stackSingleEnhance.Children.Add(checkEnhanceSingle);

            // Shown only while checkEnhanceSingle is checked.
            stackEnhanceSingle = new DockPanel { Visibility = Visibility.Hidden };
            Grid.SetColumn(stackEnhanceSingle, 1);
            stackSingleEnhance.Children.Add(stackEnhanceSingle);

            checkAutoColorSingle = new CheckBox { Content = "Auto colour" };
            checkAutoColorSingle.Checked += checkAutoColorSingle_Checked;
            checkAutoColorSingle.Unchecked += checkAutoColorSingle_Unchecked;
            stackEnhanceSingle.Children.Add(checkAutoColorSingle);

            qualitySliderSingle = new Slider { Minimum = 0, Maximum = 100, Value = 50 };
            qualitySliderSingle.ValueChanged += qualitySliderSingle_ValueChanged;
            qualitySliderSingle.PreviewMouseLeftButtonUp += qualitySliderSingle_PreviewMouseLeftButtonUp;
            stackEnhanceSingle.Children.Add(qualitySliderSingle);

            // File list
            gridListview = new Grid();
            AddRows(gridListview, "Auto", "*", "Auto");
            gridListview.SizeChanged += gridListview_SizeChanged;
            RegisterName("gridListview", gridListview);
            grid_PreviewAndList.Children.Add(gridListview);
            PlaceInColumns(grid_PreviewAndList, "*");

            txtTabList = new TextBlock();
            gridListview.Children.Add(txtTabList);

            btnOpenPhoto = new Button { Content = "Open photo" };
            btnOpenPhoto.Click += btnOpenPhoto_Click;
            gridListview.Children.Add(btnOpenPhoto);

            btnOpenCamera = new Button { Content = "Camera" };
            btnOpenCamera.Click += btnOpenCamera_Click;
            gridListview.Children.Add(btnOpenCamera);

            btnOpenFolder = new Button { Content = "Open folder" };
            btnOpenFolder.Click += btnOpenFolder_Click;
            gridListview.Children.Add(btnOpenFolder);

            checkSubFolder = new CheckBox { Content = "Include subfolders" };
            gridListview.Children.Add(checkSubFolder);

            btnShowListView = new Button { Content = "Details" };
            btnShowListView.Click += btnShowListView_Click;
            gridListview.Children.Add(btnShowListView);

            btnShowImageView = new Button { Content = "Thumbnails" };
            btnShowImageView.Click += btnShowImageView_Click;
            gridListview.Children.Add(btnShowImageView);
            // The title takes the room left beside the buttons of the top row.
            PlaceInColumns(gridListview, "Auto");
            gridListview.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);

            // Each row shows the photo's check box, bound to IsSelected, labelled with its name.
            var checkFactory = new FrameworkElementFactory(typeof(CheckBox));
            checkFactory.SetBinding(CheckBox.IsCheckedProperty, new Binding("IsSelected"));
            checkFactory.SetBinding(CheckBox.ContentProperty, new Binding("FileName"));
            lvCheckColumn = new GridViewColumn { Header = "Photo", CellTemplate = new DataTemplate { VisualTree = checkFactory } };
            var gridView = new GridView();
            gridView.Columns.Add(lvCheckColumn);

            listViewPhoto = new ListView { View = gridView, AllowDrop = true, ContextMenu = CreatePhotoContextMenu() };
            listViewPhoto.ItemsSource = new PhotoFileListData.PhotoFileList();
            listViewPhoto.Drop += listViewPhotoFiles_Drop;
            listViewPhoto.PreviewMouseLeftButtonUp += listViewPhoto_PreviewMouseLeftButtonUp;
            listViewPhoto.KeyDown += listViewPhoto_KeyDown;
            listViewPhoto.SelectionChanged += listViewPhoto_SelectionChanged;
            Grid.SetRow(listViewPhoto, 1);
            Grid.SetColumnSpan(listViewPhoto, 7);
            gridListview.Children.Add(listViewPhoto);

            imgViewPhoto = new ListBox { AllowDrop = true, ContextMenu = CreatePhotoContextMenu() };
            imgViewPhoto.KeyDown += imgViewPhoto_KeyDown;
            imgViewPhoto.PreviewMouseLeftButtonUp += imgViewPhoto_PreviewMouseLeftButtonUp;
            imgViewPhoto.Drop += imgViewPhoto_Drop;
            imgViewPhoto.SelectionChanged += imgViewPhoto_SelectionChanged;
            Grid.SetRow(imgViewPhoto, 1);
            Grid.SetColumnSpan(imgViewPhoto, 7);
            gridListview.Children.Add(imgViewPhoto);

            txtTabImageCount = new TextBlock();
            Grid.SetRow(txtTabImageCount, 2);
            gridListview.Children.Add(txtTabImageCount);

            // Output settings
            grid_OutputSettings = new Grid();
            Grid.SetRow(grid_OutputSettings, 2);
            LayoutRoot.Children.Add(grid_OutputSettings);

            txtTabOutput = new TextBlock();
            grid_OutputSettings.Children.Add(txtTabOutput);

            txtTabOutputSize = new TextBlock();
            grid_OutputSettings.Children.Add(txtTabOutputSize);

            btnOpenPhoto_Copy = new Button { Visibility = Visibility.Collapsed };
            grid_OutputSettings.Children.Add(btnOpenPhoto_Copy);

            btnOpenPhoto_Copy1 = new Button { Visibility = Visibility.Collapsed };
            grid_OutputSettings.Children.Add(btnOpenPhoto_Copy1);

            btnOpenPhoto_Copy2 = new Button { Visibility = Visibility.Collapsed };
            grid_OutputSettings.Children.Add(btnOpenPhoto_Copy2);

            btnOpenPhoto_Copy3 = new Button { Visibility = Visibility.Collapsed };
            grid_OutputSettings.Children.Add(btnOpenPhoto_Copy3);

            btnOpenPhoto_Copy4 = new Button { Visibility = Visibility.Collapsed };
            grid_OutputSettings.Children.Add(btnOpenPhoto_Copy4);

            settingsPanel = new WrapPanel();
            grid_OutputSettings.Children.Add(settingsPanel);
            PlaceInRows(grid_OutputSettings, "Auto");

            stackOutput = new StackPanel();
            settingsPanel.Children.Add(stackOutput);

            comboOutput = new ComboBox { MinWidth = 120 };
            comboOutput.SelectionChanged += comboOutput_SelectionChanged;
            stackOutput.Children.Add(comboOutput);

            stackFormat = new StackPanel();
            settingsPanel.Children.Add(stackFormat);

            comboFormat = new ComboBox { MinWidth = 120 };
            comboFormat.SelectionChanged += comboFormat_SelectionChanged;
            stackFormat.Children.Add(comboFormat);

            stackJpegQuality = new StackPanel();
            settingsPanel.Children.Add(stackJpegQuality);

            jpegQualitySlider = new Slider { Width = 150 };
            stackJpegQuality.Children.Add(jpegQualitySlider);

            stackDisplaySize = new StackPanel { Orientation = Orientation.Horizontal };
            settingsPanel.Children.Add(stackDisplaySize);

            comboSize = new ComboBox { MinWidth = 120 };
            comboSize.SelectionChanged += comboSize_SelectionChanged;
            stackDisplaySize.Children.Add(comboSize);

            btnAddResolution = new Button { Content = "Add size" };
            btnAddResolution.Click += btnAddResolution_Click;
            stackDisplaySize.Children.Add(btnAddResolution);

            btnDelResolution = new Button { Content = "Delete size" };
            btnDelResolution.Click += btnDelResolution_Click;
            stackDisplaySize.Children.Add(btnDelResolution);

            stackScaling = new StackPanel();
            settingsPanel.Children.Add(stackScaling);

            comboScaling = new ComboBox { MinWidth = 120 };
            comboScaling.SelectionChanged += comboScaling_SelectionChanged;
            stackScaling.Children.Add(comboScaling);

            checkChangeDisplaysize = new CheckBox { Content = "Change size" };
            checkChangeDisplaysize.Checked += checkChangeDisplaysize_Checked;
            checkChangeDisplaysize.Unchecked += checkChangeDisplaysize_Unchecked;
            settingsPanel.Children.Add(checkChangeDisplaysize);

            stackFitImage = new StackPanel();
            settingsPanel.Children.Add(stackFitImage);

            radioBlackBorder = new RadioButton { Content = "Fit with borders" };
            stackFitImage.Children.Add(radioBlackBorder);

            radioCutBorder = new RadioButton { Content = "Crop to fit" };
            stackFitImage.Children.Add(radioCutBorder);

            radioStretchBorder = new RadioButton { Content = "Stretch" };
            stackFitImage.Children.Add(radioStretchBorder);

            checkEnhance = new CheckBox { Content = "Enhance" };
            checkEnhance.Checked += checkEnhance_Checked;
            checkEnhance.Unchecked += checkEnhance_Unchecked;
            settingsPanel.Children.Add(checkEnhance);

            stackEnhance = new StackPanel();
            settingsPanel.Children.Add(stackEnhance);

            checkAutoOptimize = new CheckBox { Content = "Auto optimize" };
            checkAutoOptimize.Checked += checkAutoOptimize_Checked;
            checkAutoOptimize.Unchecked += checkAutoOptimize_Unchecked;
            stackEnhance.Children.Add(checkAutoOptimize);

            rectHideOptimize = new Rectangle();
            stackEnhance.Children.Add(rectHideOptimize);

            txtTabOptimize = new TextBlock();
            settingsPanel.Children.Add(txtTabOptimize);

            btnStartPhotoConvert = new Button { Content = "Convert checked photos" };
            btnStartPhotoConvert.Click += btnStartPhotoConvert_Click;
            settingsPanel.Children.Add(btnStartPhotoConvert);

            btnTargetPath = new Button { Content = "Output folder..." };
            btnTargetPath.Click += btnTargetPath_Click;
            settingsPanel.Children.Add(btnTargetPath);

            TextboxConvertPath = new TextBlock();
            settingsPanel.Children.Add(TextboxConvertPath);

            // Shown with border_Convert while a conversion runs; its fill takes the clicks meant
            // for the page beneath.
            rect_DisableGui = new Rectangle { Visibility = Visibility.Hidden, Fill = new SolidColorBrush(Color.FromArgb(128, 0, 0, 0)) };
            Grid.SetRowSpan(rect_DisableGui, 3);
            LayoutRoot.Children.Add(rect_DisableGui);

            // Conversion progress
            gridConvert = new Grid();
            border_Convert = new Border { Child = gridConvert, Visibility = Visibility.Hidden, Width = 400, Padding = new Thickness(10), Background = Brushes.White, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            Grid.SetRowSpan(border_Convert, 3);
            LayoutRoot.Children.Add(border_Convert);

            txtInfoFile = new TextBlock();
            gridConvert.Children.Add(txtInfoFile);

            txtInfoOutput = new TextBlock();
            gridConvert.Children.Add(txtInfoOutput);

            txtInfoFormat = new TextBlock();
            gridConvert.Children.Add(txtInfoFormat);

            txtInfoResolution = new TextBlock();
            gridConvert.Children.Add(txtInfoResolution);

            txtInfoQuality = new TextBlock();
            gridConvert.Children.Add(txtInfoQuality);

            progConvertCurrent = new ProgressBar { Height = 16 };
            gridConvert.Children.Add(progConvertCurrent);

            progConvertAll = new ProgressBar { Height = 16 };
            gridConvert.Children.Add(progConvertAll);

            txtConvertAll = new TextBlock();
            gridConvert.Children.Add(txtConvertAll);

            txtConvertStatus = new TextBlock();
            gridConvert.Children.Add(txtConvertStatus);

            btnOpenOutputPath = new Button { Content = "Open output folder" };
            btnOpenOutputPath.Click += btnOpenOutputPath_Click;
            gridConvert.Children.Add(btnOpenOutputPath);

            btnCancelConvert = new Button { Content = "Cancel" };
            btnCancelConvert.Click += btnCancelConvert_Click;
            gridConvert.Children.Add(btnCancelConvert);

            btnConvertDone = new Button { Content = "Done" };
            btnConvertDone.Click += btnConvertDone_Click;
            gridConvert.Children.Add(btnConvertDone);

            checkBoxShutdown = new CheckBox { Content = "Shut down when done" };
            gridConvert.Children.Add(checkBoxShutdown);
            PlaceInRows(gridConvert, "Auto");

            // Manual enhancement
            stackManualEnhance = new StackPanel();
            settingsPanel.Children.Add(stackManualEnhance);

            qualitySlider = new Slider { Minimum = 0, Maximum = 100, Value = 50, Width = 150 };
            qualitySlider.PreviewMouseLeftButtonUp += qualitySlider_PreviewMouseLeftButtonUp;
            qualitySlider.ValueChanged += qualitySlider_ValueChanged;
            qualitySlider.KeyUp += qualitySlider_KeyUp;
            stackManualEnhance.Children.Add(qualitySlider);

            checkAutoColor = new CheckBox { Content = "Auto colour" };
            checkAutoColor.Checked += checkAutoColor_Checked;
            checkAutoColor.Unchecked += checkAutoColor_Unchecked;
            stackManualEnhance.Children.Add(checkAutoColor);
        }

        /// <summary>
        /// Creates a button whose content is the returned text block, wires its click handler and
        /// appends it to stackProfiles.
        /// </summary>
        private Button CreateProfileButton(out TextBlock text, RoutedEventHandler click)
        {
            text = new TextBlock();
            var button = new Button { Content = text };
            button.Click += click;
            stackProfiles.Children.Add(button);
            // Names come from the panel's child count after the add, so the first call registers
            // btnProfile1 and txtProfile1. This needs stackProfiles empty at the start and the
            // calls made in order, and a repeated name makes RegisterName throw.
            RegisterName("btnProfile" + stackProfiles.Children.Count, button);
            RegisterName("txtProfile" + stackProfiles.Children.Count, text);
            return button;
        }

        /// <summary>
        /// Each call builds a new menu, so listViewPhoto and imgViewPhoto get separate instances
        /// with the same eight items and handlers.
        /// </summary>
        private ContextMenu CreatePhotoContextMenu()
        {
            var menu = new ContextMenu();
            menu.Items.Add(CreateMenuItem("Photo information", menuPhotoInformation_Click));
            menu.Items.Add(CreateMenuItem("Open folder", menuOpenPath_Click));
            menu.Items.Add(CreateMenuItem("Check", menuCheckItem_Click));
            menu.Items.Add(CreateMenuItem("Uncheck", menuUncheckItem_Click));
            menu.Items.Add(CreateMenuItem("Check all", menuCheckAll_Click));
            menu.Items.Add(CreateMenuItem("Uncheck all", menuUncheckAll_Click));
            menu.Items.Add(CreateMenuItem("Delete", menuDeleteItem_Click));
            menu.Items.Add(CreateMenuItem("Delete all", menuDeleteAll_Click));
            return menu;
        }

        /// <summary>
        /// Sizes such as "Auto", "*" or "20" are read as in XAML.
        /// </summary>
        private static void AddRows(Grid grid, params string[] vsHeights)
        {
            foreach (string sHeight in vsHeights)
            {
                // A new converter reads each string: "Auto" gives an auto-sized row, "*" one star
                // share, and "20" a fixed 20 units; a string it cannot read makes it throw.
                grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthConverter().ConvertFromInvariantString(sHeight) });
            }
        }

        /// <summary>
        /// Works like AddRows but appends column definitions.
        /// </summary>
        private static void AddColumns(Grid grid, params string[] vsWidths)
        {
            foreach (string sWidth in vsWidths)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthConverter().ConvertFromInvariantString(sWidth) });
            }
        }

        /// <summary>
        /// Gives every child already added a row of its own, in the Add order.
        /// </summary>
        private static void PlaceInRows(Grid grid, string sHeight)
        {
            // Rows are appended after any the grid already has, so indices continue from there,
            // and a second call would add rows again. Example: gridConvert holds 13 children at
            // the call, so it gets 13 Auto rows, numbered 0 to 12. grid_OutputSettings gets 8,
            // with settingsPanel in row 7 and the collapsed buttons taking no height.
            foreach (UIElement child in grid.Children)
            {
                AddRows(grid, sHeight);
                Grid.SetRow(child, grid.RowDefinitions.Count - 1);
            }
        }

        /// <summary>
        /// Gives every child already added a column of its own, in the Add order.
        /// </summary>
        private static void PlaceInColumns(Grid grid, string sWidth)
        {
            // Example: grid_PreviewAndList holds gridPreview and gridListview and so gets two
            // equal star columns, and gridDualView splits the same way. A child added after the
            // call stays in column 0 unless it is set.
            foreach (UIElement child in grid.Children)
            {
                AddColumns(grid, sWidth);
                Grid.SetColumn(child, grid.ColumnDefinitions.Count - 1);
            }
        }

        /// <summary>
        /// Returns a menu item with the given header and click handler; the caller adds it to a
        /// menu.
        /// </summary>
        private static MenuItem CreateMenuItem(string header, RoutedEventHandler click)
        {
            var item = new MenuItem { Header = header };
            item.Click += click;
            return item;
        }
        #endregion
    }
}
