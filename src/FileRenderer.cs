/*
 * Draws one file-list item as a Canvas. Names, dates, sizes, tags, status symbols and metadata are
 * painted into a single retained DrawingVisual, while child image elements placed on the canvas
 * show the icon and the thumbnail. The FileReference, FileViewDesignSource, BindingNotifier and
 * Thumb dependency properties feed the control, and their change callbacks, the design's
 * TempExpandEvent and OnRender all lead to UpdateAll. UpdateAll sizes and positions the children
 * through RenderChildren, then reopens the DrawingVisual and redraws it by item kind. The attached
 * FileViewDesign supplies every RenderParams block, the thumb and icon parameters, the view type
 * and the dynamic-height flag, and the item height is recomputed from these on each update.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;


namespace Melratra
{
    /// <summary>
    /// Keeps one DrawingVisual in _children next to the panel's own InternalChildren.
    /// VisualChildrenCount and GetVisualChild merge both collections, so WPF renders the drawing
    /// and the image children as one visual tree.
    /// </summary>
    class FileRenderer : Canvas
    {
        /// <summary>
        /// Registered with AffectsRender false, so a new item does not repaint by itself.
        /// OnMyDataChanged invalidates explicitly, and only when a design is already attached.
        /// </summary>
        public static readonly DependencyProperty FileReferenceProperty =
        DependencyProperty.Register("FileReference", typeof(FileFolderDataBase), typeof(FileRenderer),
        new FrameworkPropertyMetadata() { AffectsRender = false, PropertyChangedCallback = new PropertyChangedCallback(OnMyDataChanged), SubPropertiesDoNotAffectRender =true });


        public FileFolderDataBase FileReference
        {
            get { return (FileFolderDataBase)GetValue(FileReferenceProperty); }
            set 
            {            
                SetValue(FileReferenceProperty, value); 
            }
        }

        static void OnMyDataChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // A null item is ignored, so clearing the reference leaves the last drawing in place
            // until the next update.
            if (args.NewValue == null)
            {
                return;
            }
            FileRenderer uc_ = (FileRenderer)obj;
            // Without a design there is no layout to draw with yet. Attaching a design later
            // invalidates the control itself, so nothing is lost by returning here.
            if (uc_.FileViewDesignSource == null)
            {
                return;
            }
            // InvalidateVisual leads to OnRender, which calls UpdateAll; the redraw happens on the
            // next render pass, not at once.
            uc_.InvalidateVisual();
        }

        /// <summary>
        /// Carries no drawing data. Any change to a non-null value forces an immediate UpdateAll,
        /// so a binding can make the item redraw. WPF raises the callback only when the value
        /// actually changes, so the source has to supply a different object each time.
        /// </summary>
        public static readonly DependencyProperty BindingNotifierProperty =
        DependencyProperty.Register("BindingNotifier", typeof(object), typeof(FileRenderer),
        new FrameworkPropertyMetadata() { AffectsRender = false, PropertyChangedCallback = new PropertyChangedCallback(OnBindingNotifierDataChanged), SubPropertiesDoNotAffectRender = true});

        public object BindingNotifier
        {
            get { return (object)GetValue(BindingNotifierProperty); }
            set
            {          
                SetValue(BindingNotifierProperty, value);
            }
        }

        static void OnBindingNotifierDataChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue == null)
            {
                return;
            }
            FileRenderer uc_ = (FileRenderer)obj;
            // Unlike the other callbacks, this one redraws synchronously instead of going through
            // InvalidateVisual.
            uc_.UpdateAll();
        }



        /// <summary>
        /// Holds only the DrawingVisual that the constructor adds. It is kept apart from the Canvas
        /// children, so Canvas layout never positions or measures it.
        /// </summary>
        private VisualCollection _children;
        #region FileViewDesignSource  

        /// <summary>
        /// The layout description for the item. UpdateAll returns early until this is set and
        /// reports isInitalized.
        /// </summary>
        public static readonly DependencyProperty FileViewDesignSourceProperty =
        DependencyProperty.Register("FileViewDesignSource", typeof(FileViewDesign), typeof(FileRenderer),
        new FrameworkPropertyMetadata() { AffectsRender = false, PropertyChangedCallback = new PropertyChangedCallback(OnFileViewDesignSourceChanged), SubPropertiesDoNotAffectRender = true });

        public FileViewDesign FileViewDesignSource
        {
            get { return (FileViewDesign)GetValue(FileViewDesignSourceProperty); }
            set
            {
                SetValue(FileViewDesignSourceProperty, value);
            }
        }

        /// <summary>
        /// Moves the TempExpandEvent subscription from the old design to the new one, so a replaced
        /// design stops redrawing this item.
        /// </summary>
        static void OnFileViewDesignSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var uc = d as FileRenderer;
            if(e.OldValue != null)
            {
                var fvd = (FileViewDesign)e.OldValue;
                fvd.TempExpandEvent -= uc.ListBoxFileViewDesignSource_TempExpandChanged;
                fvd = null;
            }

            // Clearing the design only unsubscribes and does not redraw.
            if (e.NewValue == null)
            {
                return;
            }

            // WPF sets DisconnectedSource as the DataContext of a container whose item has been
            // removed. Such a control is neither subscribed to the new design nor invalidated.
            if (uc.DataContext == BindingOperations.DisconnectedSource)
            {
                return;
            }

            FileViewDesign fvd_n = (FileViewDesign)e.NewValue;
            // From here on, each TempExpandEvent of the design calls UpdateAll on this item.
            fvd_n.TempExpandEvent += uc.ListBoxFileViewDesignSource_TempExpandChanged;
            uc.InvalidateVisual();
        }

        //Expand/Shrink bottom part of item on demand (mouse over)
        public void ListBoxFileViewDesignSource_TempExpandChanged()
        {
            // Redraws synchronously, so a change in the design's expand state shows without
            // waiting for a layout pass.
            UpdateAll();
        }

        /// <summary>
        /// Hooked in the constructor. Unsubscribes from the design before clearing the property, so
        /// the design no longer calls into an unloaded item.
        /// </summary>
        private void FileRenderer_Unloaded(object sender, RoutedEventArgs e)
        {
            if (FileViewDesignSource != null)
            {
                FileViewDesignSource.TempExpandEvent -= this.ListBoxFileViewDesignSource_TempExpandChanged;
                // Clearing the property also runs OnFileViewDesignSourceChanged with a null new
                // value, which returns right after handling the old value.
                FileViewDesignSource = null;
            }
        }

        #endregion

        #region Thumb

        /// <summary>
        /// RenderChildren binds this to Thumb256NoDir in dynamic-height mode. Each new image then
        /// reaches OnThumbnailChanged, which resizes the thumbnail child and the item.
        /// </summary>
        public static readonly DependencyProperty ThumbProperty =
            DependencyProperty.Register("Thumb", typeof(ImageSource), typeof(FileRenderer), new PropertyMetadata(OnThumbnailChanged));

        public ImageSource Thumb
        {
            get { return (ImageSource)GetValue(ThumbProperty); }
            set { SetValue(ThumbProperty, value); }
        }

        static void OnThumbnailChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var uc = d as FileRenderer;
            if (e.NewValue == null)
            {
                return;
            }
            // With no design the thumbnail parameters are unknown, so the item is not resized.
            if (uc.FileViewDesignSource == null)
            {
                return;
            }

            var img = e.NewValue as ImageSource;

            // Resizes only the first ImageLite child found, then stops.
            foreach (UIElement c in uc.InternalChildren)
            {
                ImageLite imageLite = c as ImageLite;

                if (imageLite != null)
                {
                    
                    // The item height is the scaled thumbnail height plus the larger of the base
                    // item height and the thumbnail's top offset. For example, base 24, offset 30
                    // and a scaled thumbnail of 120 give 150.
                    double height = uc.ResizeThumbAndGetNewHeight(img.Width, img.Height, imageLite, MainSettings.Instance.ItemHeight) + Math.Max(MainSettings.Instance.ItemHeight, uc.FileViewDesignSource.ThumbParams.ImgPos.Y);
                    // Height is written only when it differs, because each assignment invalidates
                    // layout.
                    if (uc.Height != height)
                    {
                        uc.Height = height;
                    }

                    break;
                }
            }
        }
        #endregion




        static Pen ageOutlinePen = new Pen(Brushes.Black, 1);
        /// <summary>
        /// Starts at the base item height from MainSettings; UpdateAll later replaces it with the
        /// design's height.
        /// </summary>
        public FileRenderer()
        {
            Height = MainSettings.Instance.ItemHeight;

            // Creating the VisualCollection with this as owner makes the drawing a visual child of
            // the control before anything is drawn into it.
            _children = new VisualCollection(this);
            _children.Add(CreateDrawingVisualAll()); 
            HorizontalAlignment = HorizontalAlignment.Stretch;
            VerticalAlignment = VerticalAlignment.Stretch;

            // Unsubscribing on Unloaded keeps a long-lived design from calling into items that
            // have left the tree.
            Unloaded += FileRenderer_Unloaded;
        }



        /// <summary>
        /// The canvas draws its own background through base.OnRender. UpdateAll then rewrites the
        /// separate DrawingVisual instead of drawing into this drawingContext, so the content lives
        /// in the retained visual.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            UpdateAll();
        }

        private void FileItemView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateAll();
        }

        /// <summary>
        /// The one retained drawing reused across updates. Each RenderOpen replaces its previous
        /// content entirely.
        /// </summary>
        private DrawingVisual drawingVisual = new DrawingVisual();

        /// <summary>
        /// Device-pixel scale passed to every FormattedText. It is refreshed from the current
        /// monitor DPI at the start of each UpdateAll.
        /// </summary>
        private double _pixelsPerDip = 1d;
        /// <summary>
        /// Needs an item and an initialised design. It lets the design choose the visible blocks
        /// for the current width, works out a height, lays out the children, redraws the visual by
        /// item type and finally stores the height. The blocks are drawn in a fixed order:
        /// background, age bar, tag, status, name, columns, then metadata.
        /// </summary>
        public void UpdateAll()
        {
            if (this.FileReference == null || FileViewDesignSource == null || !FileViewDesignSource.isInitalized)
            {
                return;
            }
            // Below 28 pixels wide nothing readable fits. Opening and closing the context without
            // drawing clears the previous content, leaving an empty item.
            if (this.ActualWidth < 28)
            {
                using (DrawingContext dc = drawingVisual.RenderOpen()) 
                {
                }
                return;
            }

            // A Stretch item lets its container size it, because NaN means auto width. Any other
            // alignment freezes the current ActualWidth as an explicit width, so the item keeps
            // that size.
            this.HorizontalAlignment = FileViewDesignSource.ItemHorizontalAlignment;
            if (FileViewDesignSource.ItemHorizontalAlignment == HorizontalAlignment.Stretch)
            {
                this.Width = double.NaN;
            }
            else
            {
                this.Width = this.ActualWidth;
            }

            // Read here rather than cached, so moving the window to a monitor with another DPI
            // takes effect on the next update.
            _pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;

            // Lets the design switch blocks on or off for this width and DPI. The ShouldRender
            // flags checked below reflect the result of this call.
            bool ThumbON = FileViewDesignSource.UpdateVisibilities(ActualWidth, _pixelsPerDip);

            double height_ = MainSettings.Instance.ItemHeight;


            // In fixed-height mode the design's ItemHeight replaces the base height when it is
            // positive.
            if (!FileViewDesignSource.DynamicHeight)
            {
                if (FileViewDesignSource.ItemHeight > 0)
                {
                    height_ = FileViewDesignSource.ItemHeight;
                }
                // Grid view replaces both with the thumbnail height, plus room for the filename
                // lines when names go under the thumbnail. For example, a thumbnail of 96, base 24
                // and 2 lines give 144.
                if (FileViewDesignSource.FileViewType == FileViewTypes.Grid)
                {
                    if (Properties.Settings.Default.DrawFilenameUnderThumb)
                    {
                        height_ = FileViewDesignSource.ThumbParams.ImgSize.Height + (MainSettings.Instance.ItemHeight * Properties.Settings.Default.FileNameMaxLines);
                    }
                    else
                    {
                        height_ = FileViewDesignSource.ThumbParams.ImgSize.Height;
                    }
                }
                RenderChildren(height_);
            }
            else
            {
                // Dynamic mode starts from the thumbnail's scaled height, and RenderChildren may
                // raise it further.
                height_ = GetNewThumbnailHeight(FileReference.Thumb256NoDir, height_);
                double new_height = RenderChildren(height_);
                height_ = Math.Max(height_, new_height);
                // When the content needs more than the current Height, only Height is grown and
                // the drawing is left to a later update at the new size. A smaller result falls
                // through and can shrink the item at the end.
                if (height_ > Height)
                {
                    Height = height_;
                    return;
                }
            }


            // Everything below draws into the retained visual. Disposing the context commits the
            // drawing, also on the early returns inside this block.
            using (DrawingContext dc = drawingVisual.RenderOpen())
            {
                // FSI and Mod items share the file drawing path. PathData and RecycledItemData are
                // handled by the later branches, and any other item draws nothing.
                if (FileReference.ItemType == FItemTypes.FSI || FileReference.ItemType == FItemTypes.Mod)
                {
                    //File/file/mod rendering

                    FileFolderDataBase FFD = FileReference;

                    // When the design shows the parent-path block, the item is drawn as its parent
                    // path only. The return also skips the final height update.
                    if (FileViewDesignSource.TextRenderBlockParent != null && FileViewDesignSource.TextRenderBlockParent.ShouldRender)
                    {
                        DrawPath(dc, FFD);
                        return;
                    }

                    //in Files background is special block
                    DrawBackground(dc, FFD);

                    //File age indicator
                    if (Properties.Settings.Default.ShowFileAgeIndicator && FileViewDesignSource.FileViewType != FileViewTypes.Grid)
                    {
                        // The bar is left out in Grid view. It is drawn from the name block's
                        // origin, with the icon's x offset as an argument.
                        DrawAgeIndicator(dc, FileViewDesignSource.TextRenderBlockName, FFD.FileDate, FileViewDesignSource.IconParams.ImgPos.X, false);
                    }

                    // Items of type 2do and 2dx are drawn as notes: the file's text replaces the
                    // name and columns, wrapping over up to 20 lines, and the item grows to the
                    // text height.
                    if (FFD.FileType == "2do")
                    {
                        string content = ReadFileContent(FFD);
                        // The extra width handed to DrawTag puts the dot at the item's right edge,
                        // leaving room for the scrollbar unless the item sits in the navigation
                        // pane. For example, width 400, scrollbar 17 and dot radius 8 put the dot
                        // centre at 374.
                        double nofill = FileViewDesignSource.isInNavPane ? 0 : MainSettings.Instance.ScrollbarWidth;

                        DrawTag(dc, FileViewDesignSource.TextRenderBlockName, FFD, (ActualWidth - FileViewDesignSource.TextRenderBlockName.Width - FileViewDesignSource.TextRenderBlockName.Position.X) - nofill);

                        height_ = Math.Max(height_, DrawMultilineText(content, dc, FileViewDesignSource.TextRenderBlockName, ActualWidth));
                    }
                    else if (FFD.FileType == "2dx")
                    {
                        // Same as the 2do case; the two differ only in the background brush chosen
                        // by DrawBackground.
                        string content = ReadFileContent(FFD);
                        double nofill = FileViewDesignSource.isInNavPane ? 0 : MainSettings.Instance.ScrollbarWidth;

                        DrawTag(dc, FileViewDesignSource.TextRenderBlockName, FFD, (ActualWidth - FileViewDesignSource.TextRenderBlockName.Width - FileViewDesignSource.TextRenderBlockName.Position.X) - nofill);
                        height_ = Math.Max(height_, DrawMultilineText(content, dc, FileViewDesignSource.TextRenderBlockName, ActualWidth));
                    }
                    else
                    {
                        // Extra width the file name may take from the metadata column. Only
                        // designs that allow it get any; otherwise the name keeps its design
                        // width.
                        double extendFileNameOverMetadata = 0;
                        if (FileViewDesignSource.canNameBeExtendedOverMeta)
                        {
                            // With no metadata at all, the name may cover the whole metadata
                            // column.
                            if (FFD.Meta == null || !FFD.Meta.HasAny)
                            {
                                extendFileNameOverMetadata += FileViewDesignSource.TextRenderBlockMetadata.Width; //Shut Off if no Meta Element available
                            }
                            else
                            {
                                // Songs get a fixed 12 pixels. Other types get whatever the first
                                // metadata element leaves free, so a column of 200 with a first
                                // element of 150 gives 50.
                                if (FFD.GeneralFileType == GeneralFileTypes.Song)
                                {
                                    extendFileNameOverMetadata += 12;
                                }
                                else
                                {

                                    extendFileNameOverMetadata += (FileViewDesignSource.TextRenderBlockMetadata.Width - FFD.Meta.GetWidthOfFirst());

                                }
                                // A first element wider than the column would give a negative
                                // value, which is clamped to 0.
                                if (extendFileNameOverMetadata < 0)
                                {
                                    extendFileNameOverMetadata = 0;
                                }
                            }
                        }

                        // Set when either a tag dot or a status symbol took space at the right end
                        // of the name block.
                        bool status_or_tag_ok = false;
                        if (DrawTag(dc, FileViewDesignSource.TextRenderBlockName, FFD, extendFileNameOverMetadata))
                        {
                            status_or_tag_ok = true;
                        }
                        // Status symbols are drawn only outside the navigation pane, and for
                        // network paths only when the setting allows it.
                        if (!FileViewDesignSource.isInNavPane)
                        {
                            if (!FFD.IsNetworkPath || Properties.Settings.Default.ShowFileStatusOnNetwork)
                            {
                                if (DrawStatus(dc, FileViewDesignSource.TextRenderBlockName, FFD, extendFileNameOverMetadata))
                                {
                                    status_or_tag_ok = true;
                                }
                            }
                        }

                        // The dot or symbol covers the right end of the name area, so 18 pixels
                        // are taken back from the name width. This can go below zero and narrow
                        // the name under its design width, for example 0 - 18 = -18.
                        if (status_or_tag_ok)
                        {
                            extendFileNameOverMetadata -= 18;
                        }

                        // With a thumbnail, the name starts past it plus a 4-pixel gap. For
                        // example, a thumbnail at x 2 with width 64 gives 70.
                        double Filename_offset = 0;
                        if (FFD.HasThumb256NoDir())
                        {
                            Filename_offset = FileViewDesignSource.ThumbParams.ImgSize.Width + FileViewDesignSource.ThumbParams.ImgPos.X + 4;
                        }
                        if (FileViewDesignSource.TextRenderBlockName != null && FileViewDesignSource.TextRenderBlockName.ShouldRender)
                        {
                            // A thumbnail on the top row (ImgPos.Y 0) sits beside the name, so the
                            // name is moved right by the offset and also given the offset as extra
                            // width. A thumbnail placed lower leaves the name at its design
                            // position.
                            if (FileViewDesignSource.ThumbParams.ImgPos.Y == 0)
                            {
                                DrawName(dc, FFD, extendFileNameOverMetadata + Filename_offset, FileViewDesignSource.ThumbParams.ImgPos.Y == 0 ? Filename_offset : 0);
                            }
                            else
                            {
                                DrawName(dc, FFD, extendFileNameOverMetadata, 0);
                            }
                            
                        }
                        // [SHARE] entries skip all column blocks and the metadata column.
                        if (FFD.FileType != "[SHARE]")
                        {
                            if (FileViewDesignSource.TextRenderBlockDateTimeCreated != null && FileViewDesignSource.TextRenderBlockDateTimeCreated.ShouldRender)
                            {
                                DrawColumnDate(dc, FFD.FileDateCreated, FileViewDesignSource.TextRenderBlockDateTimeCreated);
                            }
                            if (FileViewDesignSource.TextRenderBlockDateTime != null && FileViewDesignSource.TextRenderBlockDateTime.ShouldRender)
                            {
                                DrawColumnDate(dc, FFD.FileDate, FileViewDesignSource.TextRenderBlockDateTime);
                            }
                            if (FileViewDesignSource.TextRenderBlockTime != null && FileViewDesignSource.TextRenderBlockTime.ShouldRender)
                            {
                                DrawColumnTime(dc, FFD.FileDate, FileViewDesignSource.TextRenderBlockTime);
                            }
                            if (FileViewDesignSource.TextRenderBlockSize != null && FileViewDesignSource.TextRenderBlockSize.ShouldRender)
                            {
                                DrawSize(dc, FFD);
                            }
                            if (FileViewDesignSource.TextRenderBlockExtension != null && FileViewDesignSource.TextRenderBlockExtension.ShouldRender)
                            {
                                DrawColumn(dc, FFD.ExtensionNoDot, FileViewDesignSource.TextRenderBlockExtension);
                            }
                            if (FileViewDesignSource.TextRenderBlockAge != null && FileViewDesignSource.TextRenderBlockAge.ShouldRender)
                            {
                                DrawAge(dc, FFD);
                            }
                            if (FileViewDesignSource.TextRenderBlockAttributes != null && FileViewDesignSource.TextRenderBlockAttributes.ShouldRender)
                            {
                                DrawColumn(dc, cHelper.GetFileAttributesFormatted(FFD.FSI), FileViewDesignSource.TextRenderBlockAttributes);
                            }
                            if (FileViewDesignSource.TextRenderBlockOwner != null && FileViewDesignSource.TextRenderBlockOwner.ShouldRender)
                            {
                                DrawColumn(dc, FFD.Owner, FileViewDesignSource.TextRenderBlockOwner);
                            }
                            if (FileViewDesignSource.TextRenderBlockMetadata != null && FileViewDesignSource.TextRenderBlockMetadata.ShouldRender)
                            {
                                // Only single-state metadata is drawn in the column. In any other
                                // state the column stays empty in this pass and ExtractMeta is
                                // called, except in Rich view, which calls ExtractMeta(true) below
                                // instead.
                                if (FFD.Meta != null && FFD.MetadataState == MetadataStates.Single)
                                {
                                    DrawMetadata(FFD.Meta, dc, FileViewDesignSource.TextRenderBlockMetadata, false, false);
                                }
                                else
                                {
                                    if (FileViewDesignSource.FileViewType != FileViewTypes.Rich)
                                    {
                                        FFD.ExtractMeta();
                                    }
                                }
                            }
                        }
                        // Rich view draws full metadata as a second line under the name, across
                        // the remaining width.
                        if (FileViewDesignSource.FileViewType == FileViewTypes.Rich)
                        {
                            //Draw Second Line

                            if (FFD.Meta != null && FFD.MetadataState == MetadataStates.Full)
                            {
                                height_ = Math.Max(height_, DrawMetadata(FFD.Meta, dc, FileViewDesignSource.TextRenderBlockName, true, FileViewDesignSource.DynamicHeight, Filename_offset));
                                // In fixed-height mode the height grown by the metadata is capped
                                // at the design's ItemHeight.
                                if (FileViewDesignSource.DynamicHeight == false && height_ > FileViewDesignSource.ItemHeight)
                                {
                                    height_ = FileViewDesignSource.ItemHeight;
                                }
                            }
                            else
                            {
                                FFD.ExtractMeta(true);
                            }

                        }
                    }
                }
                else if (FileReference as PathData != null)
                {
                    // PathData items show their full path in the name block.
                    DrawPath(dc, (PathData)FileReference);
                }
                else if (FileReference as RecycledItemData != null)
                {
                    // Recycle-bin entries show the display name, in the unimportant brush when
                    // IsGrayedOut is set.
                    RecycledItemData FFD = (RecycledItemData)FileReference;

                    if (FileViewDesignSource.TextRenderBlockName != null && FileViewDesignSource.TextRenderBlockName.ShouldRender)
                    {
                        if(FFD.IsGrayedOut)
                        {
                            DrawColumnGrayedOut(dc, FFD.DisplayName, FileViewDesignSource.TextRenderBlockName);
                        }
                        else
                        {
                            DrawColumn(dc, FFD.DisplayName, FileViewDesignSource.TextRenderBlockName);
                        }
                        
                    }
                    // Date, time, size, extension and relative age are drawn only when file system
                    // info is present. Any exception while reading it is swallowed, so the name
                    // drawn above still shows.
                    try
                    {
                        if (FFD.FSI != null && FFD.FSI.EntryInfo != null)
                        {
                            if (FileViewDesignSource.TextRenderBlockDateTime != null && FileViewDesignSource.TextRenderBlockDateTime.ShouldRender)
                            {
                                DrawColumnDate(dc, FFD.FileDate, FileViewDesignSource.TextRenderBlockDateTime);
                            }
                            if (FileViewDesignSource.TextRenderBlockTime != null && FileViewDesignSource.TextRenderBlockTime.ShouldRender)
                            {
                                DrawColumnTime(dc, FFD.FileDate, FileViewDesignSource.TextRenderBlockTime);
                            }
                            if (FileViewDesignSource.TextRenderBlockSize != null && FileViewDesignSource.TextRenderBlockSize.ShouldRender)
                            {
                                DrawSize(dc, FFD);
                            }
                            if (FileViewDesignSource.TextRenderBlockExtension != null && FileViewDesignSource.TextRenderBlockExtension.ShouldRender)
                            {
                                DrawColumn(dc, FFD.ExtensionNoDot, FileViewDesignSource.TextRenderBlockExtension);
                            }
                            if (FileViewDesignSource.TextRenderBlockAge != null && FileViewDesignSource.TextRenderBlockAge.ShouldRender)
                            {
                                DrawAge(dc, FFD.FileDateRelative);
                            }
                        }
                    }
                    catch { }
                }
            }
            // Stores the computed height when it changed and is positive. In dynamic mode this can
            // also shrink the item, because only the growing case returned early.
            if (Height != height_ && height_ > 0)
            {
                Height = height_;
            }
        }

        /// <summary>
        /// Positions and sizes each Canvas child and returns the larger of minHeight and the
        /// thumbnail-driven height, which is used only in dynamic mode. ImageLite children are
        /// treated as the thumbnail, Image children tagged Icon as the file icon, and other Image
        /// children as a Thumbnail-bound picture. Along the way it switches the ImageLite binding
        /// by thumbnail size and records the choice in thumbSpecs.
        /// </summary>
        private double RenderChildren(double minHeight)
        {
            double heightOverall = minHeight;

            foreach (UIElement c in InternalChildren)
            {
                ImageLite imageLite = c as ImageLite;

                if (imageLite != null)
                {
                    // Thumbnails switched off in the design hide the ImageLite but leave its
                    // bindings untouched.
                    if(FileViewDesignSource == null || !FileViewDesignSource.ThumbParams.IsON)
                    {
                        c.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        //Thumb
                        double x = FileViewDesignSource.TextRenderBlockName.Position.X + FileViewDesignSource.ThumbParams.ImgPos.X;
                        // The thumbnail's x is relative to the name block, except in Grid view
                        // where it is absolute. Negative positions are clamped to the left edge.
                        if (FileViewDesignSource.FileViewType == FileViewTypes.Grid) { x = FileViewDesignSource.ThumbParams.ImgPos.X; }
                        if (x < 0) { x = 0; }
                        //Thumb

                        imageLite.Width = FileViewDesignSource.ThumbParams.ImgSize.Width;
                        
                        // Only fixed-height mode pins the thumbnail height; in dynamic mode
                        // ResizeThumbAndGetNewHeight sets it.
                        if (!FileViewDesignSource.DynamicHeight) //FileView height-locked
                        {
                            imageLite.Height = FileViewDesignSource.ThumbParams.ImgSize.Height;
                        }
                        
                        // Stretch.None keeps the image at its natural size, top-aligned at the
                        // design offset. Every other stretch mode picks the vertical alignment of
                        // the image content below.
                        switch (FileViewDesignSource.ThumbStretch)
                        {
                            case Stretch.None:
                                {
                                    imageLite.AlignmentY = System.Windows.Media.AlignmentY.Center;
                                    SetLeft(c, x);
                                    SetTop(c, FileViewDesignSource.ThumbParams.ImgPos.Y);
                                    imageLite.Stretch = Stretch.None;
                                    imageLite.VerticalAlignment = VerticalAlignment.Top;
                                    break;
                                }
                            default:
                                {
                                    // Dynamic mode aligns the content to the top and pushes the
                                    // thumbnail down at least one item height, so it starts below
                                    // the name line. For example, base 24 and offset 0 give a top
                                    // of 24.
                                    double yLocal = FileViewDesignSource.ThumbParams.ImgPos.Y;

                                    if (FileViewDesignSource.DynamicHeight)
                                    {

                                        //FileView vertical Height fill
                                        imageLite.AlignmentY = System.Windows.Media.AlignmentY.Top;
                                        yLocal = Math.Max(MainSettings.Instance.ItemHeight, yLocal);
                                    }
                                    else if (FileViewDesignSource.FileViewType == FileViewTypes.Grid && Properties.Settings.Default.DrawFilenameUnderThumb)
                                    {
                                        // When the name is drawn under a grid thumbnail, bottom
                                        // alignment keeps the picture resting on the name.
                                        imageLite.AlignmentY = System.Windows.Media.AlignmentY.Bottom;
                                    }
                                    else
                                    {
                                        //FileView height-locked
                                        imageLite.AlignmentY = System.Windows.Media.AlignmentY.Center;
                                    }

                                    SetLeft(c, x);
                                    SetTop(c, yLocal);
                                    imageLite.Stretch = FileViewDesignSource.ThumbStretch;
                                    imageLite.VerticalAlignment = VerticalAlignment.Top;
                                    break;
                                }
                        }

                        //Change the sources

                        if (FileViewDesignSource.DynamicHeight)
                        {
                            // In dynamic mode the first pass binds both the ImageLite source and
                            // this control's Thumb property to Thumb256NoDir. Later passes find
                            // thumbSpecs set and resize from the loaded source instead, adding the
                            // top offset as in OnThumbnailChanged.
                            if (thumbSpecs == ThumbSpecs.Thumb256NoDir)
                            {
                                if (imageLite.Source != null)
                                {
                                    heightOverall = Math.Max(heightOverall, ResizeThumbAndGetNewHeight(imageLite.Source.Width, imageLite.Source.Height, imageLite, heightOverall) + Math.Max(MainSettings.Instance.ItemHeight, FileViewDesignSource.ThumbParams.ImgPos.Y));
                                }
                            } 
                            else
                            {
                                // Binding Thumb as well makes OnThumbnailChanged resize the item
                                // as soon as the image arrives, without waiting for a redraw.
                                Binding binding = new Binding("Thumb256NoDir");
                                binding.Mode = BindingMode.OneWay;
                                SetBinding(ThumbProperty, binding);
                                SetImageLiteBinding(imageLite, "Thumb256NoDir");
                            }
                        }
                        else
                        {
                            if(thumbSpecs == ThumbSpecs.Thumb256NoDir)
                            {
                                //Destroy binding, otherwise it will keep resizing.
                                BindingOperations.ClearBinding(this, ThumbProperty);
                            }
                            // In fixed-height mode the source is chosen by displayed width: over
                            // 96 pixels binds Thumb256, otherwise Thumb96. thumbSpecs prevents
                            // rebinding when the matching source is already set, so a width of 128
                            // binds Thumb256 once and a width of 64 binds Thumb96.
                            if (thumbSpecs != ThumbSpecs.Thumb256 && imageLite.Width > 96)
                            {
                                SetImageLiteBinding(imageLite, "Thumb256");
                            }
                            else if (thumbSpecs != ThumbSpecs.Thumb96 && imageLite.Width <= 96)
                            {
                                SetImageLiteBinding(imageLite, "Thumb96");
                            }
                        }

                        
                        // Visibility is restored every pass, because the thumbnail may have been
                        // hidden while thumbnails were off.
                        c.Visibility = Visibility.Visible;
                        
                    }
                }
                else
                {
                    // Plain Image children are told apart by Tag: "Icon" marks the file icon and
                    // anything else a thumbnail picture. Tag must be set, since ToString is called
                    // on it.
                    Image image = c as Image;
                    if(image != null)
                    {
                        // Fixed at 1, so icon and picture sizes equal the design sizes.
                        double scale = 1;
                        if (image.Tag.ToString() == "Icon")
                        {
                            if (FileViewDesignSource != null && !FileViewDesignSource.IconParams.IsON)
                            {
                                c.Visibility = Visibility.Hidden;
                            }
                            else
                            {
                                // Grid cells narrower than 48 hide the icon and skip the rest of
                                // this child.
                                if (FileViewDesignSource?.FileViewType == FileViewTypes.Grid && FileViewDesignSource?.GridThumbWidth < 48)
                                {
                                    c.Visibility = Visibility.Hidden;
                                    continue;
                                }

                                if (c.Visibility != Visibility.Visible)
                                {
                                    c.Visibility = Visibility.Visible;
                                }
                                image.Width = FileViewDesignSource.IconParams.ImgSize.Width * scale;
                                image.Height = FileViewDesignSource.IconParams.ImgSize.Height * scale;

                                double xIco = FileViewDesignSource.TextRenderBlockName.Position.X + FileViewDesignSource.IconParams.ImgPos.X;
                                // Centres the icon vertically within the base item height, then
                                // adds the design's y offset. For example, an item of 24 and an
                                // icon of 16 give 4 plus ImgPos.Y.
                                double yIco = (MainSettings.Instance.ItemHeight - image.Height) / 2;
                                SetTop(image, FileViewDesignSource.IconParams.ImgPos.Y + yIco);
                                SetLeft(image, xIco);
                            }
                        }
                        else
                        {
                            if (FileViewDesignSource != null && !FileViewDesignSource.ThumbParams.IsON)
                            {
                                c.Visibility = Visibility.Hidden;
                            }
                            else
                            {
                                double x = FileViewDesignSource.TextRenderBlockName.Position.X + FileViewDesignSource.ThumbParams.ImgPos.X;
                                // Binds to Thumbnail only while no source exists, so an existing
                                // source or binding is kept.
                                if(image.Source == null)
                                {
                                    Binding binding = new Binding("Thumbnail");
                                    binding.Mode = BindingMode.OneWay;
                                    image.SetBinding(Image.SourceProperty, binding);
                                }
                                
                                // Stretch.None places the picture next to the name block at the
                                // design thumbnail size, moved down by FontSizeMultiplier.
                                if (FileViewDesignSource.ThumbStretch == Stretch.None)
                                {
                                    SetLeft(c, x);
                                    SetTop(c, FileViewDesignSource.ThumbParams.ImgPos.Y + MainSettings.Instance.FontSizeMultiplier);
                                    image.Width = FileViewDesignSource.ThumbParams.ImgSize.Width * scale;
                                    image.Height = FileViewDesignSource.ThumbParams.ImgSize.Height * scale;
                                }
                                else
                                {
                                    // Any other stretch anchors the picture at the top-left corner
                                    // and always draws it unscaled. The design thumbnail size is
                                    // applied only once a source with non-zero height has loaded.
                                    SetLeft(c, 0);
                                    if (image.Source != null && image.Source.Height != 0)
                                    {
                                        image.Width = FileViewDesignSource.ThumbParams.ImgSize.Width;
                                        image.Height = FileViewDesignSource.ThumbParams.ImgSize.Height;
                                        SetTop(c, 0);
                                    }
                                    else
                                    {
                                        SetTop(c, 0);
                                    }
                                    
                                    image.Stretch = Stretch.None;
                                    image.VerticalAlignment = VerticalAlignment.Top;
                                }

                                c.Visibility = Visibility.Visible;
                            }
                        }
                    }
                }
            }
            return heightOverall;
        }

        /// <summary>
        /// Returns the whole file text on every redraw of a note item, or a dash when the file does
        /// not exist. Any read exception becomes a fixed message instead of propagating out of
        /// drawing.
        /// </summary>
        private string ReadFileContent(FileFolderDataBase file)
        {
            try
            {
                if (!cHelperFiles.FileExists(file.FullPath)) { return "-"; }

                return Alphaleonis.Win32.Filesystem.File.ReadAllText(file.FullPath);
            }
            catch
            {
                return "Error reading file content";
            }
        }




        /// <summary>
        /// Returns the shared drawingVisual field rather than a new visual, so the constructor's
        /// child and the visual UpdateAll redraws are the same object.
        /// </summary>
        private DrawingVisual CreateDrawingVisualAll()
        {
            return drawingVisual;
        }

        /// <summary>
        /// Draws the file name in the name block and returns the width it was given.
        /// </summary>
        double DrawName(DrawingContext dc, FileFolderDataBase file, double addToNameWidth, double offsetx)
        {   
            bool showExten = Properties.Settings.Default.ShowFileExtension;
            // The extension is hidden when the extension column is visible and the setting asks
            // for that. It is forced back on for empty names, as the note below says.
            if (showExten && Properties.Settings.Default.HideExtensionIfExtensionColumnVisible == true && FileViewDesignSource.TextRenderBlockExtension.ShouldRender == true)
            {
                showExten = false;
            }
            if (showExten == false && string.IsNullOrEmpty(file.FileName))
            {
                showExten = true; //Folders exten = ""
            }

            // Grid view ignores the extra width, because grid names are centred over the cell in
            // DrawTextGroup.
            if(FileViewDesignSource.FileViewType == FileViewTypes.Grid)
            {
                addToNameWidth = 0;
            }

            // For example, a block of 200 with 50 extra gives 250; a negative extra from the tag
            // or status space narrows it.
            double NameWidth = FileViewDesignSource.TextRenderBlockName.Width + addToNameWidth;
            bool isNameShortened = false;

            TextBlockGroup tbg;
            // End trimming, and every Grid view, leaves shortening to the converter. Otherwise the
            // legacy function cuts the name to fit NameWidth before conversion.
            if (Properties.Settings.Default.FileNameTrimming == FileNameTrimming.End || FileViewDesignSource.FileViewType == FileViewTypes.Grid)
            {
                tbg = FileRendererHelper.FileNameConverter(file, showExten);
            }
            else
            {
                //Legacy shortening function for main file name
                Tuple<string, string> split = FileRendererHelper.TrimToFitName(file.FileName, file.Extension, NameWidth, showExten);
                tbg = FileRendererHelper.FileNameConverter(file, split.Item1, split.Item2, showExten);
                // The name counts as shortened when the cut part is shorter than the full file
                // name.
                if(file.FileName.Length > split.Item1.Length)
                {
                    isNameShortened = true;
                }
            }


            DrawTextGroup(tbg, dc, FileViewDesignSource.TextRenderBlockName, NameWidth, offsetx);

            // The tooltip state is set anew on each draw, so an item that widens until its name
            // fits loses the tooltip again.
            if(tbg.IsShortened | isNameShortened)
            {
                ToolTipService.SetToolTip(this, file.FileNameWithExt);
                ToolTipService.SetIsEnabled(this, true);
            }
            else
            {
                ToolTipService.SetIsEnabled(this, false);
            }

            return NameWidth;
        }


        void DrawColumn(DrawingContext dc, string prop, RenderParams renderParams)
        {   //Serves every single column drawn
            DrawTextSimple(prop, dc, renderParams);
        }

        void DrawColumnGrayedOut(DrawingContext dc, string prop, RenderParams renderParams)
        {  
            DrawTextSimpleGray(prop, dc, renderParams);
        }

        /// <summary>
        /// Uses the block's own format if set, else the global date format, both with the invariant
        /// culture, so month and day names do not follow the user's culture.
        /// </summary>
        void DrawColumnDate(DrawingContext dc, DateTime prop, RenderParams renderParams)
        {
            string s = string.IsNullOrEmpty(renderParams.StringFormat) ? prop.ToString(Properties.Settings.Default.DateFormat, CultureInfo.InvariantCulture) : prop.ToString(renderParams.StringFormat, CultureInfo.InvariantCulture);
            DrawTextSimple(s, dc, renderParams);
        }
        void DrawColumnTime(DrawingContext dc, DateTime prop, RenderParams renderParams)
        {
            // Unlike the date, time formatting uses the current culture, because ToString without
            // a provider does.
            string s = string.IsNullOrEmpty(renderParams.StringFormat) ? prop.ToString(Properties.Settings.Default.TimeFormat) : prop.ToString(renderParams.StringFormat);
            DrawTextSimple(s, dc, renderParams);
        }

        /// <summary>
        /// Draws a coloured bar at the left edge, only for dates that
        /// DateTimeHelpers.IsThisOrLastWeek accepts.
        /// </summary>
        void DrawAgeIndicator(DrawingContext dc, RenderParams renderParams, DateTime date, double xOffset, bool small)
        {
            if (!Helpers.DateTimeHelpers.IsThisOrLastWeek(date))
            {
                //No Indicator
                return;
            }
            // An item under 5 pixels high has no room for the bar.
            if (Height < 5)
            {
                //Too Small
                return;
            }

            // Freezing makes the brush read-only, so WPF can use it in the drawing without
            // tracking changes.
            SolidColorBrush bg = new SolidColorBrush(cHelper.ConvertToFileColor(date,true));
            bg.Freeze();

            // The bar starts at y 2, so a full-height bar on an item of 24 ends at 22 and a small
            // bar is 4 tall.
            double end = small ? 4 : Height - 4;

            // The bar is 6 wide starting at x -4, so 4 pixels lie left of the canvas origin and 2
            // inside it.
            Rect rect = new Rect(new Point(-4, 2), new Size(6, end));
            dc.DrawRectangle(bg, null, rect);
        }

        /// <summary>
        /// Fills the age cell with the colour for the date; the false argument selects the other
        /// colour variant from the one the age bar uses.
        /// </summary>
        void DrawAgeBackground(DrawingContext dc, RenderParams renderParams, DateTime date)
        {   
            SolidColorBrush bg = new SolidColorBrush(cHelper.ConvertToFileColor(date, false));
            bg.Freeze();

            // The fill is 1.5 pixels wider than the block and one base item high.
            Rect rect = new Rect(renderParams.Position, new Size(renderParams.Width + 1.5, MainSettings.Instance.ItemHeight));
            dc.DrawRectangle(bg, null, rect);
        }

        /// <summary>
        /// With age colouring, the text is drawn in black over the coloured cell so it stays
        /// readable on any age colour.
        /// </summary>
        void DrawAge(DrawingContext dc, FileFolderDataBase file)
        {
            if (Properties.Settings.Default.UseFileAgeColor)
            {
                DrawAgeBackground(dc, FileViewDesignSource.TextRenderBlockAge, file.FileDate);
                DrawTextSimpleCustomBrush(file.FileDateRelative, dc, FileViewDesignSource.TextRenderBlockAge, Brushes.Black);
            }
            else
            {
                DrawTextSimple(file.FileDateRelative, dc, FileViewDesignSource.TextRenderBlockAge);
            }
        }
        /// <summary>
        /// Recycle-bin entries pass only the relative-age string, so they never get the coloured
        /// background.
        /// </summary>
        void DrawAge(DrawingContext dc, string FileDateRelative)
        {
            DrawTextSimple(FileDateRelative, dc, FileViewDesignSource.TextRenderBlockAge);
        }

        /// <summary>
        /// Folders use the stored folder size and its state, and the converter may return null, in
        /// which case nothing is drawn. Files read the size from file system info, with any
        /// exception swallowed.
        /// </summary>
        void DrawSize(DrawingContext dc, FileFolderDataBase file)
        {
            if (file.IsFolder)
            {
                TextBlockGroup tbg = FileRendererHelper.FileSizeConverter(file.FolderSizeLong, file.FolderSizeState);
                if (tbg != null)
                {
                    DrawTextGroup(tbg, dc, FileViewDesignSource.TextRenderBlockSize);
                }
            }
            else
            {
                try
                {
                    if (file.FSI != null && file.FSI.EntryInfo != null)
                    {
                        TextBlockGroup tbg = FileRendererHelper.FileSizeConverter(file.FSI.EntryInfo.FileSize, FolderSizeState.Set);
                        DrawTextGroup(tbg, dc, FileViewDesignSource.TextRenderBlockSize);
                    }
                }
                catch { }
            }
        }
        /// <summary>
        /// Fits the parent path into the full item width. It sets a tooltip when the path was
        /// shortened but never clears one.
        /// </summary>
        void DrawPath(DrawingContext dc, FileFolderDataBase file)
        {
            TextBlockGroup tbg = FileRendererHelper.PathToGroup(file.ParentPath, ActualWidth);
            DrawTextGroup(tbg, dc, FileViewDesignSource.TextRenderBlockParent, ActualWidth);
            if (tbg.IsShortened) { ToolTipService.SetToolTip(this, file.ParentPath); }
        }

        /// <summary>
        /// Fits the full path into the name block less 8 pixels of margin; the tooltip rule is the
        /// same as for the parent path.
        /// </summary>
        void DrawPath(DrawingContext dc, PathData file)
        {
            TextBlockGroup tbg = FileRendererHelper.FilePathToGroup(file, FileViewDesignSource.TextRenderBlockName.Width - 8);
            DrawTextGroup(tbg, dc, FileViewDesignSource.TextRenderBlockName);
            if (tbg.IsShortened) { ToolTipService.SetToolTip(this, file.FullPath); }
        }



        /// <summary>
        /// Draws a status symbol right-aligned within the block width, shifted by add minus 2 and
        /// fixed at y 2. The glyph therefore ends at Position.X + Width + add - 2.
        /// </summary>
        void DrawSymbol(string text, DrawingContext dc, RenderParams renderParams, double add)
        {   //Puts Font Symbol on the right, works as a icon
            Point position = renderParams.Position;
            position = new Point(position.X + add - 2, 2);

            // SetForegroundBrush afterwards replaces the foreground given here with the important
            // brush for the whole text.
            FormattedText temp = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, MainSettings.Instance.TextTypefaceSymbol, MainSettings.Instance.FontSize, MainSettings.Instance.TextForegroundBrush, null, MainSettings.TextFormattingModeGlobal, _pixelsPerDip);    
            temp.TextAlignment = TextAlignment.Right;
            temp.MaxTextWidth = renderParams.Width;
            temp.SetForegroundBrush(MainSettings.Instance.TextImportantBrush);

            dc.DrawText(temp, position);
        }



        /// <summary>
        /// Like DrawTextSimple but in a caller-chosen brush, with no ellipsis and no important or
        /// unimportant ranges.
        /// </summary>
        void DrawTextSimpleCustomBrush(string text, DrawingContext dc, RenderParams renderParams, SolidColorBrush brush)
        {   //Solidcolor pen for file age
            if (text == null)
            {
                return;
            }

            Point position = renderParams.Position;

            FormattedText temp = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, MainSettings.Instance.TextTypeface, MainSettings.Instance.FontSize, brush, null, MainSettings.TextFormattingModeGlobal, _pixelsPerDip);
            temp.MaxLineCount = 1;
            temp.MaxTextWidth = renderParams.Width;
            temp.TextAlignment = renderParams.TextAlign;

            
            if (FileViewDesignSource.isDesignView) { DrawHelperLine(dc, renderParams, temp.Baseline); }

            dc.DrawText(temp, position);

        }
        /// <summary>
        /// Draws one line clipped to the block width with an ellipsis. A null text draws nothing.
        /// </summary>
        void DrawTextSimple(string text, DrawingContext dc, RenderParams renderParams)
        {   //Used by columns or impromptu text
            if (text == null)
            {
                return;
            }

            Point position = renderParams.Position;

            FormattedText temp = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, MainSettings.Instance.TextTypeface, MainSettings.Instance.FontSize, MainSettings.Instance.TextForegroundBrush, null, MainSettings.TextFormattingModeGlobal, _pixelsPerDip);
            temp.MaxLineCount = 1;
            temp.MaxTextWidth = renderParams.Width;
            temp.TextAlignment = renderParams.TextAlign;
            temp.Trimming = TextTrimming.CharacterEllipsis;

            // MarkImportant and MarkUnimportant are (start, count) character ranges, where -1
            // means none. They must lie within the text, or SetForegroundBrush throws.
            if (renderParams.MarkImportant.Item1 != -1)
            {
                temp.SetForegroundBrush(MainSettings.Instance.TextImportantBrush, renderParams.MarkImportant.Item1, renderParams.MarkImportant.Item2);
            }

            // Applied after the important range, so characters in both ranges end up in the
            // unimportant brush.
            if (renderParams.MarkUnimportant.Item1 != -1)
            {
                temp.SetForegroundBrush(MainSettings.Instance.TextUnimportantBrush, renderParams.MarkUnimportant.Item1, renderParams.MarkUnimportant.Item2);
            }

            if (FileViewDesignSource.isDesignView) { DrawHelperLine(dc, renderParams, temp.Baseline); }

            dc.DrawText(temp, position);

        }

        

        /// <summary>
        /// Draws the whole text in the unimportant brush, limited to one line and without an
        /// ellipsis.
        /// </summary>
        void DrawTextSimpleGray(string text, DrawingContext dc, RenderParams renderParams)
        {   //Used by columns or impromptu text
            if (text == null)
            {
                return;
            }

            Point position = renderParams.Position;

            FormattedText temp = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, MainSettings.Instance.TextTypeface, MainSettings.Instance.FontSize, MainSettings.Instance.TextUnimportantBrush, null, MainSettings.TextFormattingModeGlobal, _pixelsPerDip);
            temp.MaxLineCount = 1;
            temp.MaxTextWidth = renderParams.Width;
            temp.TextAlignment = renderParams.TextAlign;

            dc.DrawText(temp, position);

        }

        /// <summary>
        /// Draws note text over up to 20 lines and returns its height, or 0 for null, so the caller
        /// can grow the item.
        /// </summary>
        double DrawMultilineText(string text, DrawingContext dc, RenderParams renderParams, double totalWidth)
        {   //Used by columns or impromptu text
            if (text == null)
            {
                return 0d;
            }

            Point position = renderParams.Position;

            Brush b = (Brush)Application.Current.Resources["ListItemToDoForegroundBrush"];

            FormattedText temp = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, MainSettings.Instance.TextTypeface, MainSettings.Instance.FontSize, b, null, MainSettings.TextFormattingModeGlobal, _pixelsPerDip);
            temp.MaxLineCount = 20;
            // The text runs from the block's x to 20 pixels before the right edge, but never
            // narrower than 32. For example, a width of 400 and x 30 give 350.
            temp.MaxTextWidth = Math.Max(32, totalWidth - renderParams.Position.X - 20);
            temp.TextAlignment = renderParams.TextAlign;

            dc.DrawText(temp, position);

            return temp.Height;
        }

        /// <summary>
        /// Draws design-view guides. A green baseline spans the block width; for left alignment an
        /// orange segment marks the padding to the left, with an 8-pixel dark orange tick at its
        /// end and a 5-pixel green tick at the block's right end. Right alignment mirrors this.
        /// </summary>
        private static void DrawHelperLine(DrawingContext dc, RenderParams renderParams, double YOffset)
        {
            Point position = renderParams.Position;
            double width = renderParams.Width;
            double padding = renderParams.Padding * MainSettings.Instance.FontSizeMultiplier;

            Pen pen = new Pen(Brushes.LightGreen, 1);
            Pen pen2 = new Pen(Brushes.Orange, 1);
            Pen pen3 = new Pen(Brushes.DarkOrange, 1);

            dc.DrawLine(pen, new Point(position.X + 1, position.Y + YOffset), new Point(position.X - 1 + width, position.Y + YOffset));
            if (renderParams.TextAlign == TextAlignment.Left)
            {
                dc.DrawLine(pen2, new Point(position.X + 1 - padding, position.Y + YOffset), new Point(position.X, position.Y + YOffset));
                dc.DrawLine(pen3, new Point(position.X + 1 - padding, position.Y + YOffset), new Point(position.X + 1 - padding, position.Y + YOffset - 8));
                dc.DrawLine(pen, new Point(position.X - 1 + width, position.Y + YOffset), new Point(position.X - 1 + width, position.Y + YOffset - 5));
            }
            else if (renderParams.TextAlign == TextAlignment.Right)
            {
                dc.DrawLine(pen2, new Point(position.X + width, position.Y + YOffset), new Point(position.X + width + padding - 1, position.Y + YOffset));
                dc.DrawLine(pen, new Point(position.X + 1, position.Y + YOffset), new Point(position.X + 1, position.Y + YOffset - 5));
                dc.DrawLine(pen3, new Point(position.X + width + padding - 1, position.Y + YOffset), new Point(position.X + width + padding - 1, position.Y + YOffset - 8));
            }
        }

        /// <summary>
        /// Builds one FormattedText from the group through FileRendererHelper and draws it. Grid
        /// views centre it over the cell, and other views place it at the block position plus
        /// xoffset.
        /// </summary>
        void DrawTextGroup(TextBlockGroup g, DrawingContext dc, RenderParams renderParams, double width = -1, 
            double xoffset = 0)
        {   //Used by filename. consists from multiple text blocks

            Point position = renderParams.Position;

            // Grid96t is true for grid cells at least 96 wide. Only then is the item height passed
            // as the text height limit; otherwise -1 means no limit.
            bool Grid96t = (FileViewDesignSource.FileViewType == FileViewTypes.Grid && ActualWidth >= 96);


            FormattedText temp = FileRendererHelper.GetFormattedTextGroup(g, dc, renderParams, _pixelsPerDip, width, Grid96t ? ActualHeight : -1);

            // In design view an empty text is swapped for a blank placeholder group, so the guide
            // lines still have a baseline to sit on.
            if (FileViewDesignSource.isDesignView)
            {
                if(string.IsNullOrWhiteSpace(temp.Text))
                {
                    //Empty Design Emulator
                    temp = FileRendererHelper.GetFormattedTextGroup(FileRendererHelper.CreateBlankTextGroup(), dc, renderParams, _pixelsPerDip, width, -1);
                }
                DrawHelperLine(dc, renderParams, temp.Baseline);
            }

            if (FileViewDesignSource.FileViewType == FileViewTypes.Grid) 
            {//In Grid Mode: Filename Div Text is smaller than div Width -> Center The text. If enabled, put it under image.
                // A cell under 48 wide always has Grid96t false, so narrow grid cells skip the
                // name for photos and images only; other types still draw it.
                if (ActualWidth < 48)
                {
                    //Only Enough To Render Thumbnail So Exit The Function.
                    if ((FileReference.GeneralFileType == GeneralFileTypes.Photo || FileReference.GeneralFileType == GeneralFileTypes.Image) && Grid96t == false)
                    {
                        return;
                    }
                    
                }
                //Center The Thumbnail Depending On Length
                double xcopy = (ActualWidth - temp.Width) / 2;
                // xcopy centres the text in the cell, so a cell of 120 with text of 80 gives 20.
                // ycopy puts the text just below the thumbnail, or over its bottom edge; a
                // thumbnail of 96 with text of 16 gives 80.
                double ycopy = 0;

                if (Properties.Settings.Default.DrawFilenameUnderThumb)
                {
                    //Only Place Under The Thumbnail
                    ycopy = FileViewDesignSource.ThumbParams.ImgSize.Height;
                }
                else
                {
                    //Overlap Over The Thumbnail
                    ycopy = FileViewDesignSource.ThumbParams.ImgSize.Height - temp.Height;
                }


                // Text taller than the thumbnail would give a negative y, which is clamped to the
                // top.
                if (ycopy < 0) { ycopy = 0; }
                Point copyPosition = new Point(xcopy, ycopy);


                // Overlapping text gets a backdrop 2 pixels wider on each side and 1 taller on
                // each side, so it stays readable over the image.
                if (!Properties.Settings.Default.DrawFilenameUnderThumb)
                {
                    Brush b = (Brush)Application.Current.Resources["TextBackgroundOverlayBrush"];
                    //Backround For String
                    dc.DrawRectangle(b, null, new Rect(new Point(copyPosition.X - 2, copyPosition.Y - 1), new Size(temp.Width + 4, temp.Height + 2)));
                }

                dc.DrawText(temp, copyPosition);
            }
            else
            {
                dc.DrawText(temp, new Point(position.X + xoffset, position.Y));
            }


        }

        /// <summary>
        /// Draws the metadata elements from GetAsList at their own x offsets and returns the bottom
        /// of the lowest text drawn, or 0 when nothing was drawn.
        /// </summary>
        double DrawMetadata(FileMetadata fileMetadata, DrawingContext dc, RenderParams renderParams, bool fullBlock, bool autoresize, double offsetx = 0)
        {
            //Used by media columns like Date, Artis, Album - depends also cHelperMetadata

            if (fileMetadata == null) { return 0; }

            // The full block starts one item height down and runs to the right edge less the
            // scrollbar. Column mode uses the block width on the top row.
            double x = renderParams.Position.X + offsetx;

            double width;
            if (fullBlock)
            {
                width = ActualWidth - x - MainSettings.Instance.ScrollbarWidth;
            }
            else
            {
                width = renderParams.Width;
            }

            // The element list depends on the available width, so a narrower item can get fewer or
            // shorter elements.
            List<FileMetadataElement> list = fileMetadata.GetAsList(width); //dependant on one of renderParams

            if (list == null || list.Count() == 0)
            {
                return 0;
            }

            // Autoresize PDFs fit as many lines as the space below the first row holds, and other
            // autoresize types use the MetaMaxLineCount setting. Fixed mode allows one line unless
            // the first element is multiline.
            int MaxLines = 1;
            if (autoresize)
            {
                if (fileMetadata.GeneralFileType == GeneralFileTypes.Pdf)
                {
                    // For example, Height 100 and item height 24 give floor(76 / 24) = 3 lines.
                    MaxLines = (int)Math.Floor((Height- 0 - MainSettings.Instance.ItemHeight) / MainSettings.Instance.ItemHeight);
                }           
                else
                {
                    MaxLines = Properties.Settings.Default.MetaMaxLineCount;
                }
            }
            else
            {
                if (list[0].Multiline)
                {
                    // Assumes 9-pixel lines, with 8 pixels reserved and one line kept free. Height
                    // 100 and item height 24 give (int)(68 / 9) - 1 = 6, because the cast
                    // truncates 7.55 to 7.
                    MaxLines = (int)((Height - 8 - MainSettings.Instance.ItemHeight) / 9) - 1;
                }
            }

            // A multiline first element switches every element to the fixed font size 11.
            double fontSize = list[0].Multiline ? 11 : MainSettings.Instance.FontSize;

            // Too little height for a single line draws nothing and returns 0.
            if (MaxLines < 1)
            {
                return 0;
            }

            double yoffset = fullBlock ? MainSettings.Instance.ItemHeight : 0;

            double pdfPageHeight = 0;

            for (int temp = 0; temp < list.Count; temp++)
            {
                FileMetadataElement elem = list[temp];

                Point position_ = new Point(x + elem.Pos, yoffset);

                if (elem.Text != null)
                {
                    FormattedText ft = new FormattedText(elem.Text, CultureInfo.CurrentCulture,FlowDirection.LeftToRight, MainSettings.Instance.TextTypeface, fontSize, MainSettings.Instance.TextUnimportantBrush, null, MainSettings.TextFormattingModeGlobal, _pixelsPerDip);
                    ft.MaxLineCount = MaxLines;
                    ft.MaxTextWidth = elem.Width;
                    ft.TextAlignment = elem.TextAlign;
                    ft.Trimming = TextTrimming.CharacterEllipsis;

                    if (FileViewDesignSource.isDesignView) { DrawHelperLine(dc, renderParams, ft.Baseline); }

                    dc.DrawText(ft, position_);

                    // Tracks the lowest text bottom for every file type, not only PDFs. This is
                    // the value callers use to grow the item.
                    pdfPageHeight = Math.Max(pdfPageHeight, position_.Y + ft.Height);
                }
            }
            return pdfPageHeight;
        }

        //Tag
        bool DrawTag(DrawingContext dc, RenderParams p, FileFolderDataBase FFD, double add)
        {
            // Tags are looked up by full path in DatabaseSingleton's Tags. An untagged item draws
            // nothing and returns false, so the name keeps its width.
            if (!DatabaseSingleton.Instance.Tags.TryGetValue(FFD.FullPath, out var tag))
            {
                return false;
            }
            // The value is used as both radii, so the dot is at most 16 across and never taller
            // than the base item height.
            double width = Math.Min(8, MainSettings.Instance.ItemHeight / 2);
            double x = p.Position.X + p.Width - width - 1 + add;
            // y works out to ItemHeight / 2, so the dot is centred vertically. For example, an
            // item of 24 gives radius 8 and y 12.
            double w = width, h = width, y = (MainSettings.Instance.ItemHeight - h) / 2 + h / 2;

            // x puts the dot's centre one radius plus 1 inside the block's right edge, moved by
            // add.
            dc.DrawEllipse(cHelper.GetBrushFromTag(tag), null, new Point(x, y), w, h);
            return true;
        }

        //Backround
        void DrawBackground(DrawingContext dc, FileFolderDataBase FFD)
        {
            // Note items use fixed resource brushes. Other items get a faint tag colour only when
            // the background setting selects tags.
            Brush b = null;
            if (FFD.FileType == "2do")
            {
                b = (Brush)Application.Current.Resources["ListItemToDoBackgroundBrush"];
            }
            else if (FFD.FileType == "2dx")
            {
                b = (Brush)Application.Current.Resources["ListItemToDoDoneBackgroundBrush"];
            }
            else if (Properties.Settings.Default.ItemBackgroundColorSource == ItemBackgroundColorSources.Tag)
            {
                if (DatabaseSingleton.Instance.Tags.TryGetValue(FFD.FullPath, out var tag))
                {
                    // The tag brush is cloned before its opacity is set, so the shared brush keeps
                    // its colour elsewhere; a clone of a frozen brush can also be changed.
                    b = cHelper.GetBrushFromTag(tag).Clone();
                    b.Opacity = 0.19;
                }
            }

            if (b != null)
            {
                // Covers the whole render size of the item.
                dc.DrawRectangle(b, null, new Rect(this.RenderSize));
            }
        }

        bool DrawStatus(DrawingContext dc, RenderParams p, FileFolderDataBase FFD, double add)
        {
            //Draws single statuses 

            //This is distinctly different from the multistatus of files. All as font symbols, drawn on File name.

            string symbol = FFD.Status;
            // A null or empty status draws nothing and returns false, so the caller does not take
            // width from the name.
            if (string.IsNullOrEmpty(symbol))
            {
                return false;
            }

            // The same add as for the tag, so a tag dot and a status symbol land at the same right
            // end of the name block.
            DrawSymbol(symbol, dc, p, add);
            return true;
        }


        /// <summary>
        /// Returns a new visual holding a gray outline as wide as the item and 60 tall.
        /// </summary>
        private DrawingVisual CreateDrawingVisualRectangle()
        {
            DrawingVisual drawingVisual = new DrawingVisual();


            DrawingContext dc = drawingVisual.RenderOpen();
            Rect rect = new Rect(new Point(0, 0), new Size(ActualWidth, 60));
            Pen pen1 = new Pen(Brushes.Gray, 1);


            dc.DrawRectangle(null, pen1, rect);


            // Closing the context commits the rectangle to the visual.
            dc.Close();

            return drawingVisual;
        }

        /// <summary>
        /// Counts the Canvas children plus the single DrawingVisual held in _children.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return _children.Count + InternalChildren.Count; }
        }


        /// <summary>
        /// With exactly two Canvas children, the drawing goes between them (child 0, drawing, child
        /// 1). The first child therefore renders below the drawn text and the second above it.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (InternalChildren.Count == 2)
            {
                if (index == 0)
                {
                    return InternalChildren[0];
                }
                else if (index == 1)
                {
                    return _children[0];
                }
                return InternalChildren[1];
            }
            else
            {
                // With any other count, all Canvas children come first and the drawing last, so it
                // renders on top.
                if (index < InternalChildren.Count)
                {
                    return InternalChildren[index];
                }
                return _children[index - InternalChildren.Count];
            }
        }


        #region ThumbAnimation

        /// <summary>
        /// Records which property the ImageLite source is bound to. It stays Unset until
        /// RenderChildren first binds and is changed only by SetImageLiteBinding.
        /// </summary>
        private ThumbSpecs thumbSpecs = ThumbSpecs.Unset;
        private int newIndex = 0;
        private List<int> visualIndexes = new List<int>();

        /// <summary>
        /// Hit-tests this control at the click position relative to the sender, and passes the hits
        /// to myCallback.
        /// </summary>
        private void MyVisualHost_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Point hitPoint = e.GetPosition((UIElement)sender);
            // Perform a hit test.
            VisualTreeHelper.HitTest(this,
                null,
                new HitTestResultCallback(myCallback),
                new PointHitTestParameters(hitPoint));
        }

        public HitTestResultBehavior myCallback(HitTestResult result)
        {
            // Toggles a hit DrawingVisual between full opacity and 0.4. The exact type check
            // ignores subclasses and other visuals.
            if (result.VisualHit.GetType() == typeof(DrawingVisual))
            {
                if (((DrawingVisual)result.VisualHit).Opacity == 1)
                {
                    ((DrawingVisual)result.VisualHit).Opacity = 0.4;
                }
                else
                {
                    ((DrawingVisual)result.VisualHit).Opacity = 1;
                }
            }
            // Stops after the first result, so only the topmost hit visual toggles.
            return HitTestResultBehavior.Stop;
        }


        /// <summary>
        /// Binds the ImageLite source one-way to the named property of the DataContext and records
        /// the choice in thumbSpecs, which RenderChildren reads to avoid rebinding.
        /// </summary>
        private void SetImageLiteBinding(ImageLite imageLite, string bindTo)
        {
            Binding binding = new Binding(bindTo);
            binding.Mode = BindingMode.OneWay;
            imageLite.SetBinding(ImageLite.SourceProperty, binding);


            // Names other than these three still bind but leave thumbSpecs unchanged.
            switch (bindTo)
            {

                case "Thumb96":
                    thumbSpecs = ThumbSpecs.Thumb96;
                    break;
                case "Thumb256":
                    thumbSpecs = ThumbSpecs.Thumb256;
                    break;
                case "Thumb256NoDir":
                    thumbSpecs = ThumbSpecs.Thumb256NoDir;
                    break;
            }
        }

        /// <summary>
        /// Scales an image of w by h into the design thumbnail box and returns the height it will
        /// take, never below minHeight.
        /// </summary>
        private double GetNewThumbnailHeight(double w, double h, double minHeight)
        {
            if(FileViewDesignSource == null)
            {
                return minHeight;
            }
            // Images or design widths smaller than minHeight simply get minHeight. For example, w
            // 20 with a minimum of 24 gives 24.
            if (w < minHeight || h < minHeight || FileViewDesignSource.ThumbParams.ImgSize.Width < minHeight)
            {
                return minHeight;
            }
            double height_;
            // Portrait images take the smaller of their own height and the design height. With a
            // design of 160x120, a 100x200 image gives 120.
            if (h > w)
            {
                if (FileViewDesignSource.ThumbParams.ImgSize.Height > h)
                {
                    height_ = h;
                }
                else
                {
                    height_ = FileViewDesignSource.ThumbParams.ImgSize.Height;
                }

                // If the portrait image is still relatively wider than the design box, the height
                // comes from fitting its width instead.
                double ratioTrue = w / h;
                double ratioDesign = FileViewDesignSource.ThumbParams.ImgSize.Width / FileViewDesignSource.ThumbParams.ImgSize.Height;


                if (ratioTrue > ratioDesign)
                {
                    height_= (h * FileViewDesignSource.ThumbParams.ImgSize.Width / w);
                }

            }
            else
            {
                // Landscape or square images are shrunk to the design width when wider. A 320x200
                // image in a design 160 wide gives 100; narrower images keep their own height.
                if (w > FileViewDesignSource.ThumbParams.ImgSize.Width)
                {
                    double resize = FileViewDesignSource.ThumbParams.ImgSize.Width / w;
                    height_ = h * resize;
                }
                else
                {
                    height_ = h;
                }
            }

            // Results below the minimum are raised to it.
            if (height_ < minHeight)
            {
                height_ = minHeight;
            }

            return height_;
        }

        private double GetNewThumbnailHeight(ImageSource img, double minHeight)
        {

            // A missing image gives the minimum height.
            if (img == null)
            {
                return minHeight;
            }
            return GetNewThumbnailHeight(img.Width, img.Height, minHeight);
        }


        public double ResizeThumbAndGetNewHeight(double w, double h, ImageLite img, double minHeight)
        {
            //Run this method instead of direct set property!
            double currentHeight = img.Height;
            double height_ = this.GetNewThumbnailHeight(w, h, minHeight);
            
            // The image height is written only when it changes, so an unchanged size triggers no
            // layout.
            if(currentHeight != height_)
            {
                img.Height = height_;
            }
            
            return height_;
        }
        /// <summary>
        /// Sets the item and the image to a height scaled from a 96-pixel width, stretched
        /// uniformly, capped at 192 and raised to the base item height.
        /// </summary>
        public void AnimateHeightOLD(double w, double h, ImageLite img)
        {

            // The two steps amount to h * 96 / w. For example, a 200x300 image gives 144.
            double height_ = (h * 256 / w);
            height_ = height_ / 256 * 96;

            // Tall images are capped at 192, twice the 96-pixel reference width.
            if (height_ > 192)
            {
                height_ = 192;
            }
            img.Stretch = Stretch.Uniform;
            double minHeight = MainSettings.Instance.ItemHeight;

            if (height_ < minHeight)
            {
                height_ = minHeight;
            }
            // Returns without resizing only when the result is still below 1, which requires a
            // base item height under 1.
            if (height_ < 1)
            {
                return;
            }
            this.Height = height_;
            img.Height = height_;
        }

        #endregion

        }
}
