/*
 * Previews the file or folder bound to FileToPreview. It shows an image view with wheel zoom and
 * drag panning, a MediaElement player, a PDF viewer, a text view or a hosted Windows Forms shell
 * preview. A change of FileToPreview shallow-copies the item into FileToPreviewClone and calls
 * LoadImage. LoadImage pushes the item on filestack, records its path in FilePathUIThread and
 * starts a task on an STA scheduler; that task pops only the newest item and clears the rest. The
 * task checks special paths on the dispatcher, then tries folder thumbnails, email text, PDF,
 * media, decoded images, shell thumbnails, archive listings and plain text in turn, and finally
 * falls back to the shell preview or an icon. Most display steps first compare the item's path
 * with FilePathUIThread, so a late result for an older selection is dropped. Loaded wires the
 * scroll, zoom and timer handlers that Unloaded removes.
 */
using Alphaleonis.Win32.Filesystem;
using Jam.Shell;
using Melratra;
using Melratra.Helpers;
using Melratra.V4;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Melratra.Properties;
using Path = Alphaleonis.Win32.Filesystem.Path;
using File = Alphaleonis.Win32.Filesystem.File;

namespace Melratra
{
	public partial class PreviewControl : UserControl
	{
		/// <summary>
		/// Point in grid coordinates that sat at the viewport center after the last zoom;
		/// OnScrollViewerScrollChanged uses it to keep that point centered when the extent changes
		/// and no mouse position was recorded.
		/// </summary>
		private Point? lastCenterPositionOnTarget;
		/// <summary>
		/// Mouse position over grid captured by a wheel zoom; the next extent change consumes it
		/// once to keep the zoom anchored under the cursor, then sets it back to null.
		/// </summary>
		private Point? lastMousePositionOnTarget;
		/// <summary>
		/// Last pointer position of a left-button drag pan, in scrollViewer coordinates; null when
		/// no drag is in progress, which makes OnMouseMove do nothing.
		/// </summary>
		private Point? lastDragPoint;
		/// <summary>
		/// Shell preview control created by InitSFP and hosted in FormsHost; it stays null until
		/// InitSFP runs, so the methods that touch it check for null first.
		/// </summary>
		private ShellFilePreview SFP;
		private bool mediaPlayerIsPlaying;
		/// <summary>
		/// True while the progress thumb is being dragged, so timer_Tick does not overwrite the
		/// slider value under the user's hand.
		/// </summary>
		private bool userIsDraggingSlider;
		/// <summary>
		/// One-second dispatcher timer created in Loaded and torn down in Unloaded; its tick moves
		/// the progress slider to the media position.
		/// </summary>
		private DispatcherTimer timer;
		private PdfViewer pdfViewer;
		private PdfimumViewer pdfimumViewer;
		/// <summary>
		/// Interop host that carries SFP inside FormsHostHolder; Unloaded disposes it and sets it
		/// to null.
		/// </summary>
		private System.Windows.Forms.Integration.WindowsFormsHost FormsHost;
		/// <summary>
		/// DPI of the hosting window, captured on the UI thread in LoadImage and read later by the
		/// background task and by DisplayImage when rescaling bitmaps.
		/// </summary>
		private DpiScale _dpiScale;
		/// <summary>
		/// Mute state toggled by the M key; AdjustVolume forces the player volume to 0 while it is
		/// set.
		/// </summary>
		private bool isMuted;

		#region IsInWindow

		/// <summary>
		/// True enables the shell preview tab, autoplay of media, the shell preview fallback for
		/// unknown files, and decoding images without downscaling.
		/// </summary>
		public static readonly System.Windows.DependencyProperty IsInWindowProperty =
			System.Windows.DependencyProperty.Register("IsInWindow", typeof(bool), typeof(PreviewControl), new PropertyMetadata(OnIsInWindowChanged));

		public bool IsInWindow { get { return (bool)GetValue(IsInWindowProperty); } set { SetValue(IsInWindowProperty, value); } }

		private static void OnIsInWindowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			PreviewControl MyPreviewControl = (PreviewControl)d;
			MyPreviewControl.IsInWindowThreadSafe = (bool)e.NewValue;     //cant check somethings thats bound from another thread
		}

		/// <summary>
		/// Kept in step only by OnIsInWindowChanged; LoadAndShowFullSizeImage reads this field, not
		/// the dependency property, when it runs on the STA task.
		/// </summary>
		internal bool IsInWindowThreadSafe;

		#endregion

		#region FileNameProperty

		/// <summary>
		/// Display name of the current preview; the display paths set it from FilePathUIThread and
		/// Clear empties it.
		/// </summary>
		public static readonly DependencyProperty FileNameProperty =
			DependencyProperty.Register("FileName", typeof(string), typeof(PreviewControl),
			new PropertyMetadata(string.Empty));

		public string FileName
		{
			get { return (string)GetValue(FileNameProperty); }
			set { SetValue(FileNameProperty, value); }
		}

		/// <summary>
		/// Shows only the file-name part of the path; if Path.GetFileName throws, the whole string
		/// is shown instead.
		/// </summary>
		private void DisplayFilename(string fullpath)
		{
			try
			{
				FileName = Path.GetFileName(fullpath);
			}
			catch
			{
				FileName = fullpath;
			}
		}

		#endregion

		/// <summary>
		/// Reset to empty by Clear, ClearMultimedia and the tab click handlers.
		/// </summary>
		public string PreviewImageLastLoaded = "";
		/// <summary>
		/// Shallow copy of the item being previewed. Image zoom loading, thumbnail extraction, the
		/// GIF loop, the text tab and the context menu read this copy rather than the bound
		/// FileToPreview.
		/// </summary>
		public FileFolderDataBase FileToPreviewClone;

		//------------------------------
		//Stack
		//------------------------------
		private ConcurrentStack<string> PreviewStack = new ConcurrentStack<string>();
		private static readonly object PreviewStackLock = new object();
		/// <summary>
		/// Pending preview requests. LoadImage pushes each selection; a task pops the top one and
		/// clears the rest, so a burst of selection changes collapses into one load of the newest
		/// item.
		/// </summary>
		private ConcurrentStack<FileFolderDataBase> filestack = new ConcurrentStack<FileFolderDataBase>();
		/// <summary>
		/// Path of the most recently requested item. Background steps compare their item's path
		/// with it before showing anything, which drops stale results. A full Clear sets it to
		/// null, so the same file can be loaded again.
		/// </summary>
		private string FilePathUIThread;
		/// <summary>
		/// GPS column values read by TryGetGPS for the current JPEG; GPSButton_Click builds its map
		/// query from them.
		/// </summary>
		private cGPSInfo GPSInfoCurrent;
		/// <summary>
		/// Twice the PreviewPanelMinHeight application resource; the cast requires that resource to
		/// exist as a double when the control is constructed.
		/// </summary>
		private double PREVIEW_HEIGHT_COLLAPSED = (double)Application.Current.Resources["PreviewPanelMinHeight"] * 2;

		#region Events, Handlers & Timers

		//------------------------------
		//Preview Loader Stuff Start
		//------------------------------
		private void ThisPreviewControl_Unloaded(object sender, RoutedEventArgs e)
		{
			// Detaches the handlers that Loaded attached, so a control that is loaded again does
			// not receive each event twice.
			this.scrollViewer.PreviewMouseLeftButtonDown -= this.OnMouseLeftButtonDown;
			this.scrollViewer.PreviewMouseLeftButtonUp -= this.OnMouseLeftButtonUp;
			this.scrollViewer.MouseMove -= this.OnMouseMove;
			this.scrollViewer.PreviewMouseWheel -= this.OnPreviewMouseWheel;
			this.scrollViewer.ScrollChanged -= this.OnScrollViewerScrollChanged;

			// The timer is stopped and dropped; Loaded creates a fresh one.
			if (timer != null)
			{
				timer.Stop();
				timer.Tick -= timer_Tick;
				timer = null;
			}

			// A full clear drops the shown image and FilePathUIThread, so a later load starts from
			// nothing.
			Clear();

			// SFP's event is unhooked and the host is disposed; InitSFP must run again to bring
			// the shell preview back.
			if (FormsHost != null)
			{
				if (SFP != null)
				{
					SFP.LoadPreview -= SFP_LoadPreview;
				}

				FormsHost.Child = null;
				FormsHost.Dispose();
				FormsHost = null;
			}

			// Queued requests that no task has popped yet are discarded.
			filestack.Clear();

			// Drops the PDF paths and the media source so no viewer keeps referring to the old
			// file.
			if (pdfViewer != null) pdfViewer.PdfPath = null;
			if (pdfimumViewer != null) pdfimumViewer.PdfPath = null;
			ME.Source = null;
		}

		/// <summary>
		/// With PreviewSmoothInterpolate off, nearest-neighbor scaling applies from the start;
		/// DisplayImage later picks the mode for each image.
		/// </summary>
		public PreviewControl()
		{
			IsInWindow = false;

			InitializeComponent();

			//disable-antialiasing images in preview
			if (!Melratra.Properties.Settings.Default.PreviewSmoothInterpolate)
			{
				RenderOptions.SetBitmapScalingMode(PreviewImage, BitmapScalingMode.NearestNeighbor);
			}
		}

		/// <summary>
		/// Creates the shell preview control and its Windows Forms host. Neither the constructor
		/// nor Loaded runs this, and until it runs TryToOpenInSFP does nothing.
		/// </summary>
		internal void InitSFP()
		{
			SFP = new ShellFilePreview();
			SFP.LoadPreview += SFP_LoadPreview;

			//Windows form integration (wfi)
			FormsHost = new System.Windows.Forms.Integration.WindowsFormsHost();
			FormsHostHolder.Content = FormsHost;
			FormsHost.Child = SFP;

			try
			{
				// Copies the dialog background color into both the WPF host and the WinForms
				// control, with alpha dropped; a missing or non-solid brush makes the cast throw,
				// and the empty catch ignores it.
				var color = (SolidColorBrush)Application.Current.Resources["DialogBackgroundBrush"];
				FormsHost.Background = color;
				SFP.BackColor = System.Drawing.Color.FromArgb(color.Color.R, color.Color.G, color.Color.B);
			}
			catch { }
		}

		/// <summary>
		/// Wires panning, zoom and scroll handlers on scrollViewer, starts the position timer,
		/// hides both PDF viewers, and resets media and text without discarding the current image
		/// or request path.
		/// </summary>
		private void ThisPreviewControl_Loaded(object sender, RoutedEventArgs e)
		{
			this.scrollViewer.PreviewMouseLeftButtonDown += this.OnMouseLeftButtonDown;
			this.scrollViewer.PreviewMouseLeftButtonUp += this.OnMouseLeftButtonUp;
			this.scrollViewer.MouseMove += this.OnMouseMove;
			this.scrollViewer.PreviewMouseWheel += this.OnPreviewMouseWheel;
			this.scrollViewer.ScrollChanged += this.OnScrollViewerScrollChanged;

			timer = new DispatcherTimer();
			timer.Interval = TimeSpan.FromSeconds(1);
			timer.Tick += timer_Tick;
			timer.Start();

			if (pdfViewer != null) pdfViewer.Visibility = Visibility.Hidden;
			if (pdfimumViewer != null) pdfimumViewer.Visibility = Visibility.Hidden;

			ClearMediaPlayer();
			Clear(false);

			// The shell preview tab is offered only when IsInWindow is true, the release is not a
			// store build, and EnableSFP is on.
			if (!IsInWindow || MainSettings.Instance.ProgramRelease == ProgramReleases.StoreFree || MainSettings.Instance.ProgramRelease == ProgramReleases.StorePro || !Melratra.Properties.Settings.Default.EnableSFP)
			{
				TabActiveX.Visibility = Visibility.Collapsed;
			}
			// Ends the loading indicator, whose property default is true.
			IsLoadingPreview = false;
		}

		/// <summary>
		/// Moves the slider only while media plays, the duration is known, and neither a slider
		/// drag nor a held left button is in progress. Example: a 90 s clip at 30 s gives Maximum
		/// 90 and Value 30.
		/// </summary>
		private void timer_Tick(object sender, EventArgs e)
		{
			if (!IsMediaPlaying)    //don't update position for audio
				return;

			if (ME != null)
				if (ME.Source != null)
				{
					if (ME.NaturalDuration.HasTimeSpan && !userIsDraggingSlider && Mouse.LeftButton != MouseButtonState.Pressed)
					{
						sliProgress.Minimum = 0;
						sliProgress.Maximum = ME.NaturalDuration.TimeSpan.TotalSeconds;
						sliProgress.Value = ME.Position.TotalSeconds;
					}
				}
		}

		private void sliProgress_DragStarted(object sender, DragStartedEventArgs e)
		{
			userIsDraggingSlider = true;
		}

		/// <summary>
		/// Seeks to where the thumb was dropped; slider values are in seconds.
		/// </summary>
		private void sliProgress_DragCompleted(object sender, DragCompletedEventArgs e)
		{
			userIsDraggingSlider = false;
			if (ME != null)
				ME.Position = TimeSpan.FromSeconds(sliProgress.Value);
		}

		/// <summary>
		/// Handles track clicks as well as drags. With no duration yet, the click is kept as a
		/// fraction of the old Maximum and the media is paused to make it open; if a duration is
		/// then known, the fraction is applied to it. Example: Value 25 of Maximum 100 gives 0.25,
		/// and a 200 s duration then seeks to 50 s.
		/// </summary>
		private void sliProgress_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			userIsDraggingSlider = false;

			if (ME != null)
			{
				double progr = 0;
				if (!ME.NaturalDuration.HasTimeSpan)
				{
					progr = sliProgress.Value / sliProgress.Maximum;

					//force load to get duration
					ME.Pause();
					if (ME.NaturalDuration.HasTimeSpan)
					{
						sliProgress.Maximum = ME.NaturalDuration.TimeSpan.TotalSeconds;
						ME.Position = TimeSpan.FromSeconds(sliProgress.Maximum * progr);
					}
				}
				else
					ME.Position = TimeSpan.FromSeconds(sliProgress.Value);
			}
		}

		/// <summary>
		/// Drag panning scrolls by the opposite of the pointer movement, so the content follows the
		/// cursor. Example: moving 10 px right lowers HorizontalOffset by 10.
		/// </summary>
		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			if (lastDragPoint.HasValue)
			{
				Point posNow = e.GetPosition(scrollViewer);

				double dX = posNow.X - lastDragPoint.Value.X;
				double dY = posNow.Y - lastDragPoint.Value.Y;

				lastDragPoint = posNow;

				scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - dX);
				scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - dY);
			}
		}

		/// <summary>
		/// Starts a pan unless the press landed on a scrollbar or outside the viewport. Capturing
		/// the mouse keeps moves and the release arriving when the pointer leaves the viewer.
		/// </summary>
		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			ScrollBar sb = cHelper.FindAncestor<ScrollBar>((DependencyObject)e.OriginalSource);
			bool clickedOnScrollBar = sb != null;

			if (clickedOnScrollBar)
				return;

			Point mousePos = e.GetPosition(scrollViewer);

			if (mousePos.X <= scrollViewer.ViewportWidth && mousePos.Y < scrollViewer.ViewportHeight) //make sure we still can use the scrollbars
			{
				scrollViewer.Cursor = Cursors.SizeAll;
				lastDragPoint = mousePos;
				Mouse.Capture(scrollViewer);
			}
		}

		/// <summary>
		/// Each wheel notch changes ZoomFactor by one, whatever the delta size, within 1 to 24. The
		/// cursor position is stored first so OnScrollViewerScrollChanged can keep it fixed.
		/// </summary>
		private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			try
			{
				lastMousePositionOnTarget = Mouse.GetPosition(grid);

				//--------------------------------
				//do zoom
				//--------------------------------
				int value = ZoomFactor;
				value = value + Math.Sign(e.Delta);

				//clamp
				if (value >= 1 && value < 25)
					ZoomFactor = value;

				//--------------------------------
				//attempt to load full-size image (be carefull before using it, check if its loaded via IsFullSizePreviewImageLoaded)
				//--------------------------------
				if (ZoomFactor > 1 && !IsFullSizePreviewImageLoaded)
				{
					// The first zoom past 1 on a raster image (SVG excluded) decodes the file at
					// full resolution without downscaling; that sets IsFullSizePreviewImageLoaded,
					// so it happens once per item.
					if ((FileToPreviewClone?.GeneralFileType == GeneralFileTypes.Image || FileToPreviewClone?.GeneralFileType == GeneralFileTypes.Photo)
						&& FileToPreviewClone?.FileType != "svg")
					{
						var dpi = VisualTreeHelper.GetDpi(Window.GetWindow(this));
						var loadedIG = this.LoadAndShowFullSizeImage(FileToPreviewClone, dpi, false);
					}
				}

				//--------------------------------
				//set the zoom transformations
				//--------------------------------

				scaleTransform.ScaleX = ZoomFactor;
				scaleTransform.ScaleY = ZoomFactor;

				// Remembers the grid point under the viewport center for the scroll handler's
				// fallback anchor.
				Point centerOfViewport = new Point(scrollViewer.ViewportWidth / 2, scrollViewer.ViewportHeight / 2);
				lastCenterPositionOnTarget = scrollViewer.TranslatePoint(centerOfViewport, grid);
			}
			catch (System.Exception ex)
			{
				Telemetry.TrackException(ex);
			}

			// Marked handled even after a tracked exception, so the scroll viewer never scrolls on
			// the wheel.
			e.Handled = true;
		}

		/// <summary>
		/// Ends any pan: restores the cursor, releases capture and clears the drag point so
		/// OnMouseMove stops scrolling.
		/// </summary>
		private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			scrollViewer.Cursor = Cursors.Arrow;
			scrollViewer.ReleaseMouseCapture();
			lastDragPoint = null;
		}

		/// <summary>
		/// Sets the scale directly from a slider value, which need not be a whole number, and
		/// records the center point the same way the wheel path does.
		/// </summary>
		private void OnSliderValueChanged(object sender,
			RoutedPropertyChangedEventArgs<double> e)
		{
			scaleTransform.ScaleX = e.NewValue;
			scaleTransform.ScaleY = e.NewValue;

			var centerOfViewport = new Point(scrollViewer.ViewportWidth / 2,
											 scrollViewer.ViewportHeight / 2);
			lastCenterPositionOnTarget = scrollViewer.TranslatePoint(centerOfViewport, grid);
		}

		/// <summary>
		/// Runs when zoom changes the extent. It measures how far the anchor moved in grid
		/// coordinates, converts that into extent pixels by the extent-to-grid ratio, and scrolls
		/// back by that amount. The anchor is the mouse position if a wheel zoom stored one, else
		/// the previous viewport center.
		/// </summary>
		private void OnScrollViewerScrollChanged(object sender,
			ScrollChangedEventArgs e)
		{
			if (e.ExtentHeightChange != 0 || e.ExtentWidthChange != 0)
			{
				Point? targetBefore = null;
				Point? targetNow = null;

				if (!lastMousePositionOnTarget.HasValue)
				{
					Point centerOfViewport = new Point(scrollViewer.ViewportWidth / 2, scrollViewer.ViewportHeight / 2);
					Point centerOfTargetNow = scrollViewer.TranslatePoint(centerOfViewport, grid);

					targetBefore = lastCenterPositionOnTarget;
					targetNow = centerOfTargetNow;
				}
				else
				{
					targetBefore = lastMousePositionOnTarget;
					targetNow = Mouse.GetPosition(grid);

					lastMousePositionOnTarget = null;
				}

				if (targetBefore.HasValue)
				{
					double dXInTargetPixels = targetNow.Value.X - targetBefore.Value.X;
					double dYInTargetPixels = targetNow.Value.Y - targetBefore.Value.Y;

					// Example: a grid 500 wide with an extent of 1500 after zoom gives 3, so an
					// anchor that moved 20 grid units needs a 60 px scroll.
					double multiplicatorX = e.ExtentWidth / grid.Width;
					double multiplicatorY = e.ExtentHeight / grid.Height;

					double newOffsetX = scrollViewer.HorizontalOffset -
										dXInTargetPixels * multiplicatorX;
					double newOffsetY = scrollViewer.VerticalOffset -
										dYInTargetPixels * multiplicatorY;

					// A grid Width or Height left at Auto is NaN, which makes the offsets NaN; the
					// scroll is then skipped.
					if (double.IsNaN(newOffsetX) || double.IsNaN(newOffsetY))
					{
						return;
					}

					scrollViewer.ScrollToHorizontalOffset(newOffsetX);
					scrollViewer.ScrollToVerticalOffset(newOffsetY);
				}
			}
		}
		//------------------------------
		//Zoomable scroll/pan Events End
		//------------------------------

		#endregion Events & Timers

		#region FLBProperty

		public static readonly DependencyProperty FLBProperty =
						 DependencyProperty.Register("FLBParent", typeof(FilesListBox), typeof(PreviewControl), new PropertyMetadata(null));

		public FilesListBox FLBParent
		{
			get { return (FilesListBox)GetValue(FLBProperty); }
			set { SetValue(FLBProperty, value); }
		}

		#endregion

		#region FileToPreviewProperty

		/// <summary>
		/// Registered as object but read back as FileFolderDataBase; the getter cast fails for any
		/// other type.
		/// </summary>
		public static readonly System.Windows.DependencyProperty FileToPreviewProperty =
			DependencyProperty.Register("FileToPreview", typeof(object), typeof(PreviewControl), new PropertyMetadata(OnMyDataChanged));

		public FileFolderDataBase FileToPreview { get { return (FileFolderDataBase)GetValue(FileToPreviewProperty); } set { SetValue(FileToPreviewProperty, value); } }

		/// <summary>
		/// Ignored until the control is loaded. Null clears the preview; otherwise a shallow copy
		/// is previewed, and LoadImage skips it when its path equals the one already requested.
		/// </summary>
		private static void OnMyDataChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			PreviewControl MyPreviewControl = obj as PreviewControl;

			if (!MyPreviewControl.IsLoaded)
				return;

			if (MyPreviewControl.FileToPreview == null)
			{
				MyPreviewControl.Clear();
				return;
			}

			MyPreviewControl.FileToPreviewClone = MyPreviewControl.FileToPreview.ShallowCopy();     //avoid modifications on FLB's file path
			MyPreviewControl.LoadImage(MyPreviewControl.FileToPreviewClone, false);
		}

		//load even if cached
		internal void LoadPreviewForce(FileFolderDataBase ffd)
		{
			// Unlike the property callback, this passes reload true, which bypasses the same-path
			// check, and a null item is ignored rather than clearing.
			if (ffd == null || !this.IsLoaded)
				return;

			FileToPreviewClone = ffd.ShallowCopy();     //avoid modifications on FLB's file path
			LoadImage(FileToPreviewClone, true);
		}

		#endregion

		#region FileSToPreviewProperty

		public static readonly System.Windows.DependencyProperty FileSToPreviewProperty = DependencyProperty.Register("FileSToPreview", typeof(object), typeof(PreviewControl), new PropertyMetadata(OnMyDataChangedx));

		public object FileSToPreview { get { return (object)GetValue(FileSToPreviewProperty); } set { SetValue(FileSToPreviewProperty, value); } }

		private static void OnMyDataChangedx(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			IList<object> mylist = (IList<object>)args.NewValue;
			PreviewControl MyPreviewControl = obj as PreviewControl;
			var bsmth = MyPreviewControl.FileSToPreview;
		}

		#endregion

		#region FirstFileInCollectionProperty

		public static readonly System.Windows.DependencyProperty FirstFileInCollectionProperty =
			DependencyProperty.Register("FirstFileInCollection", typeof(ImageSource), typeof(PreviewControl),
			new UIPropertyMetadata(null));

		/// <summary>
		/// The ImageSource shown by the preview; DisplayImage places each final bitmap here and the
		/// clearing methods set it to null.
		/// </summary>
		public ImageSource FirstFileInCollection
		{
			get
			{
				return (ImageSource)GetValue(FirstFileInCollectionProperty);
			}
			set
			{
				SetValue(FirstFileInCollectionProperty, value);
			}
		}

		#endregion

		#region IsMediaPlayingProperty

		public static readonly DependencyProperty IsMediaPlayingProperty = DependencyProperty.Register("IsMediaPlaying", typeof(bool), typeof(PreviewControl), new PropertyMetadata(false));

		/// <summary>
		/// True while the player is meant to run; timer_Tick, ME_MediaOpened and the P/K keys read
		/// it, and ClearMediaPlayer resets it.
		/// </summary>
		public bool IsMediaPlaying
		{
			get { return (bool)GetValue(IsMediaPlayingProperty); }
			set { SetValue(IsMediaPlayingProperty, value); }
		}

		#endregion

		/// <summary>
		/// Reset used before opening media: drops the image and GPS button, closes the player,
		/// releases the PDF path, hides the newer viewer and resets zoom. Unlike Clear, it leaves
		/// the text, SFP and FileName alone.
		/// </summary>
		private void ClearMultimedia()
		{
			FirstFileInCollection = null;
			if (ME != null)
			{
				ME.Close();
			}

			PreviewImageLastLoaded = "";
			GPSButton.Visibility = Visibility.Collapsed;
			if (pdfViewer != null)
				pdfViewer.PdfPath = null;
			if (pdfimumViewer != null)
				pdfimumViewer.Visibility = Visibility.Collapsed;

			scaleTransform.ScaleX = 1;
			scaleTransform.ScaleY = 1;
		}

		/// <summary>
		/// fullclear also drops the displayed image and FilePathUIThread. DisplayImage calls
		/// Clear(false), so the bitmap reference and request path survive while the other views
		/// reset.
		/// </summary>
		public void Clear(bool fullclear = true)
		{
			if (fullclear)
			{
				FirstFileInCollection = null;
				FilePathUIThread = null;
				if (PreviewImage?.Source != null) PreviewImage.Source = null;
			}

			if (ME != null)
			{
				ME.Close();
			}

			PreviewImageLastLoaded = "";
			TextPreview.Text = "";
			GPSButton.Visibility = Visibility.Collapsed;

			// The shell preview area is hidden and SFP emptied; it shows again only through
			// TryToOpenInSFP and SFP_LoadPreview.
			FormsHostHolder.Visibility = Visibility.Hidden;
			if (SFP != null)
			{
				SFP.Clear();
			}

			if (pdfViewer != null)
				pdfViewer.PdfPath = null;
			if (pdfimumViewer != null)
				pdfimumViewer.Visibility = Visibility.Collapsed;

			scaleTransform.ScaleX = 1;
			scaleTransform.ScaleY = 1;

			this.FileName = string.Empty;
		}

		/// <summary>
		/// Used for items that cannot be previewed: ends loading, stops media and clears fully.
		/// Since FilePathUIThread becomes null, selecting the same item again runs LoadImage again.
		/// </summary>
		private void ClearEverything()
		{
			IsLoadingPreview = false;
			ClearMediaPlayer();
			Clear(true);
		}

		//don't run on the UI thread after this
		private void LoadImage(FileFolderDataBase file, bool reload)
		{
			// Must start on the UI thread, since it reads DesiredSize, the window DPI and
			// IsInWindow before handing work to the STA task. An item whose path equals
			// FilePathUIThread is skipped unless reload is true.
			if (file == null)
				return;

			if (FilePathUIThread == file.FullPath && !reload)
				return; //no need to reload

			//--------------------
			//enqueue
			//--------------------
			filestack.Push(file);

			// Recording the path before any task starts is what lets the later path checks reject
			// older tasks still running. While previews are disabled the request is still queued
			// and recorded but no task starts; re-enabling forces a reload.
			FilePathUIThread = file.FullPath;

			//--------------------
			//Exit conditions2
			//--------------------
			if (IsPreviewEnabled == false)
				return;

			OfflineFileTxt.Visibility = Visibility.Collapsed;

			bool isInWinThreadSafe = IsInWindow; //cant access it from within other threads

			// The task starts on FactorySTA.MyStaPreview and is not awaited, so LoadImage returns
			// at once; this catch sees only failures before or during scheduling, not exceptions
			// inside the task.
			try
			{
				// Captured here because the task cannot read UI properties; paneSize goes to the
				// PDF first-page renderer.
				var paneSize = this.DesiredSize;
				_dpiScale = VisualTreeHelper.GetDpi(Window.GetWindow(this));

				//START newer better approach
				Task.Factory.StartNew(async () =>
				{
					//--------------------
					//dequeue
					//--------------------
					FileFolderDataBase fileFromTopOfStack;
					// Only the newest request is popped and the rest are cleared. Each LoadImage
					// call starts its own task, so tasks that find the stack already emptied
					// return at the null check below.
					lock (filestack)
					{
						bool success = filestack.TryPop(out fileFromTopOfStack);
						filestack.Clear();
					}

					if (fileFromTopOfStack == null)
						return;

					//--------------------
					//not in the UI-thread!
					//--------------------
					bool shouldContinue = true;

					//don't block these threads
					Dispatcher?.Invoke(() =>
					{
						ZoomFactor = 1;     //reset zoom?
						// A new item starts without a full-size decode, so the first wheel zoom
						// will load one.
						IsFullSizePreviewImageLoaded = false;

						if (fileFromTopOfStack == null)
							return;

						if (fileFromTopOfStack.FileNameWithExt.Equals("Thumbs.db"))	//not worth it, misses: RealPath etc
						{
							this.ClearEverything();
							shouldContinue = false;
							return;
						}

						// Special shell paths show a fixed system icon instead of content: the
						// device namespace root, a bare computer name and the recycle bin each get
						// their own icon index, while the WSL root just clears.
						if (fileFromTopOfStack.FSI.FullName == @"\\.\")
						{
							this.ClearEverything();
							DisplayImage(SystemIconsHelper.GetSystemIcon(15, true), false);
							shouldContinue = false;
							return;
						}
						if (cHelperFiles.IsComputerName(fileFromTopOfStack.FSI.FullName))
						{
							this.ClearEverything();
							DisplayImage(SystemIconsHelper.GetSystemIcon(13, true), false);
							shouldContinue = false;
							return;
						}
						if (cHelperFiles.IsWSLRoot(fileFromTopOfStack.FSI.FullName))
						{
							this.ClearEverything();
							shouldContinue = false;
							return;
						}

						// Reading FSI can throw for unusual entries; any failure here clears and
						// stops.
						try
						{
							if (fileFromTopOfStack.FSI.Name == "%RecycleBin%")
							{
								this.ClearEverything();
								DisplayImage(SystemIconsHelper.GetSystemIcon(32, true), false);
								shouldContinue = false;
								return;
							}
							if (fileFromTopOfStack.DoesNotExistFromFSI)
							{
								this.ClearEverything();
								shouldContinue = false;
								return;
							}
						}
						catch
						{
							this.ClearEverything();
							shouldContinue = false;
							return;
						}

						//only prompt download in 1 file at a time. if you wanna autoload all the cloud-files for download and preview, in batch, then set PreviewDownloadsCloudFiles to true
						if (fileFromTopOfStack.IsCloudOnly && !Melratra.Properties.Settings.Default.PreviewDownloadsCloudFiles)
						{
							if (!cHelperFiles.IsComputerName(fileFromTopOfStack.FSI.FullName))
							{
								// The offline note stays visible after ClearEverything, because
								// Clear does not touch OfflineFileTxt.
								OfflineFileTxt.Visibility = Visibility.Visible;
							}
							this.ClearEverything();
							shouldContinue = false;
							return;
						}

						// Missing entries and the bare backslash root clear and stop.
						if (!fileFromTopOfStack.FSI.Exists || (fileFromTopOfStack.FSI).ToString().Equals(@"\"))
						{
							this.ClearEverything();
							shouldContinue = false;
							return;
						}

						// From here the task owns the preview: loading is on and any playing media
						// is stopped.
						IsLoadingPreview = true;
						ClearMediaPlayer();
					});

					if (!shouldContinue)
						return;

					//--------------------
					//Extract shell-thumbnails (in sta thread)
					//--------------------

					cShellThumb._lastQueuedFileThumb = fileFromTopOfStack.FullPath; //for the ThumbExtractor not to extract icon overlays accidentally

					// Thumbnail the item already holds, possibly null; later steps show it first
					// or use it to decide on stretching and the final fallback.
					BitmapSource image = fileFromTopOfStack.GetAlredyExtractedThumbnail();

					//--------------------
					//FOLDER PREVIEW
					//--------------------
					if (fileFromTopOfStack.IsFolder)
					{
						//folder-icons custom (folder-thumbnails)
						BitmapSource folderCustomThumb = null;
						// Folders prefer a 256 px thumbnail cached in ThumbsDb, then the shell
						// folder thumbnail, then the item's own thumbnail. With none, a path
						// longer than 260 characters gets its own message.
						var existingThumb = ThumbsDb.Instance.GetThumbFromDb(fileFromTopOfStack.FullPath, 256);
						if (existingThumb?.Thumb != null)
						{
							folderCustomThumb = existingThumb.Thumb;
						}
						else
						{
							folderCustomThumb = cShellThumb.GetFolderIconThumbnail(fileFromTopOfStack.FullPath, 256);
						}

						if (fileFromTopOfStack.FullPath == this.FilePathUIThread)
						{
							if (folderCustomThumb != null)
							{
								DisplayImage(folderCustomThumb, false);
							}
							else if (image != null)
							{
								DisplayImage(image, false);
							}
							else if (fileFromTopOfStack.FullPath.Length > 260)
							{
								DisplayAsError(Properties.Resources.Preview_FolderPathTooLong);
							}
							else
							{
								DisplayAsError(Properties.Resources.Preview_FolderError);  //some odd problem
							}
						}
						// Folders always stop here, even when a newer request made the path check
						// fail.
						return;
					}

					//--------------------
					//FILE PREVIEWS
					//--------------------
					var type = GeneralFileTypes.Unknown;
					// GeneralFileType may throw; the failure is tracked together with the path and
					// the item is treated as Unknown.
					try { type = fileFromTopOfStack.GeneralFileType; } catch (Exception ex) { Telemetry.TrackException(new Exception(fileFromTopOfStack.FullPath + Environment.NewLine + ex.ToString())); }

					//-----------------
					//MESSAGE
					//-----------------
					if (GeneralFileTypes.Message == type)
					{
						// Messages show as formatted text in tab 2; an empty result falls through
						// to the archive and plain-text steps below.
						var emailResult = Helpers.EmailHelper.FormatEmailForPreview(fileFromTopOfStack.FullPath);
						if (!string.IsNullOrEmpty(emailResult))
						{
							if (fileFromTopOfStack.FullPath == this.FilePathUIThread)
							{
								Dispatcher.Invoke(() =>
								{
									DisplayFilename(FilePathUIThread);
									SelectTab(2);
									TextPreview.Text = emailResult;
									IsLoadingPreview = false;
								});
							}
							return;
						}
					}
					//-----------------
					//TEXT FILES OPEN AS TEXT
					//-----------------
					else if (GeneralFileTypes.Text == type)
					{
						// Text files are sent to the text view through the same handler as the
						// text tab, and the task then continues to the archive and plain-text
						// steps.
						Dispatcher.Invoke(() => { OpenAsTextBtn_Click(this, null); });
					}
					else
					{
						// Stretch is forced for images, photos and PDFs whose existing thumbnail
						// is at least 96 px on one side. Example: a 256×144 thumbnail stretches,
						// while a 64×64 one does not.
						var forceStretch = (GeneralFileTypes.Image == type || GeneralFileTypes.Photo == type || GeneralFileTypes.Pdf == type)
							&& image != null && (image.PixelWidth >= 96 || image.PixelHeight >= 96);
						if (image != null)
						{
							// A stale request returns here without trying any other source.
							if (fileFromTopOfStack.FullPath == this.FilePathUIThread)
								DisplayImage(image, forceStretch);
							else
								return;
						}

						//-----  ( note: >= WIN 8 includes IRandomAccessStream decoding from family pdf handlers in Windows.Data.Pdf.PdfDocument.LoadFromFileAsync() )
						if (fileFromTopOfStack.FileType == "pdf" || fileFromTopOfStack.FileType == "ai")
						{
							// PDF and AI files stop here whether or not they were rendered.
							if (fileFromTopOfStack.FullPath == this.FilePathUIThread)
								OpenAsPDF(fileFromTopOfStack, paneSize, _dpiScale);

							return;
						}

						//-----------------
						//VIDEOS
						//-----------------
						if (GeneralFileTypes.Video == type || GeneralFileTypes.Movie == type || GeneralFileTypes.Audio == type || GeneralFileTypes.Song == type)
						{
							// Media is opened only if still current. With autoplay on in a window,
							// the player ends loading itself. Otherwise a cached 256 px shell
							// thumbnail, never an icon, is shown as a poster, or the image is
							// cleared.
							if (fileFromTopOfStack.FullPath == this.FilePathUIThread)
							{
								Dispatcher.Invoke(() => { ClearMultimedia(); });
								OpenAsVideo(fileFromTopOfStack);
							}

							forceStretch = true;
							if (isInWinThreadSafe && Melratra.Properties.Settings.Default.PreviewAutoplayMedia) //only do it when its completely loaded! Cuz loader will be disabled...
							{
								Dispatcher.Invoke(() => { IsLoadingPreview = false; });
								return;
							}

							//get a thumbnail from the middle second to show inside of <MediaElement> right after first frame loads
							image = ExtractBigShellThumbnail(false);
							if (fileFromTopOfStack.FullPath == this.FilePathUIThread)
							{
								if (image != null)
									DisplayImage(image, forceStretch);
								else
									Dispatcher.Invoke(() => { FirstFileInCollection = null; IsLoadingPreview = false; });
							}

							return;
						}

						//-----------------
						//IMAGES
						//-----------------
						if (
							FileToPreviewClone.GeneralFileType == GeneralFileTypes.Image || FileToPreviewClone.GeneralFileType == GeneralFileTypes.Photo)
						{
							// On success GPS columns are read for JPEGs and the task stops; a
							// decode failure falls through to the shell thumbnail.
							if (LoadAndShowFullSizeImage(fileFromTopOfStack, _dpiScale, true))  //load as resized
							{
								TryGetGPS(FileToPreviewClone.FullPath);
								return;         //success
							}
						}

						//? if reaches here, guess shell can do it
						image = ExtractBigShellThumbnail(true);
						if (image != null && fileFromTopOfStack.FullPath == this.FilePathUIThread)	//solves the weird issue wrong thumbs displayed
						{
							DisplayImage(image, false);
						}
					}

					//-----------------
					//ARCHIVE FILES WITH LIST
					//-----------------
					if (type == GeneralFileTypes.Image || type == GeneralFileTypes.Photo)
					{
						// Images end here even when decoding failed, so they never reach the
						// archive or text readers.
						return;
					}

					// Zip listings try Compression first and fall back to WindowExtract if it
					// throws; other archive types use WindowExtract only. An empty listing falls
					// through to the text reader.
					if (fileFromTopOfStack.FileType == "zip")
					{
						var listOfFiles = "";
						try
						{
							listOfFiles = Compression.GetFilesListFromZip(fileFromTopOfStack.FullPath);
						}
						catch (Exception)
						{
							listOfFiles = WindowExtract.GetListOfFilesFromArchive(fileFromTopOfStack.FullPath);
						}

						if (!string.IsNullOrEmpty(listOfFiles))
						{
							if (fileFromTopOfStack.FullPath == this.FilePathUIThread)
							{
								Dispatcher.Invoke(() =>
								{
									DisplayFilename(FilePathUIThread);
									SelectTab(2);
									TextPreview.Text = listOfFiles;
									IsLoadingPreview = false;
								});
							}
							return;
						}
					}
					else if (type == GeneralFileTypes.Archive)
					{
						var listOfFiles = WindowExtract.GetListOfFilesFromArchive(fileFromTopOfStack.FullPath);
						if (!string.IsNullOrEmpty(listOfFiles))
						{
							if (fileFromTopOfStack.FullPath == this.FilePathUIThread)
							{
								Dispatcher.Invoke(() =>
								{
									DisplayFilename(FilePathUIThread);
									SelectTab(2);
									TextPreview.Text = listOfFiles;
									IsLoadingPreview = false;
								});
							}
							return;
						}

					}

					//-----------------
					//UNKNOWN BINARY FILES TO TEXT WITH ASC-II non-readable filtering
					//-----------------
					//try to read as text
					var textResult = await ReadAsTextAsync(fileFromTopOfStack);
					// ReadAsTextAsync returns text for an empty file and an error message on an
					// exception, so only a null read reaches the fallback below.
					if (!string.IsNullOrEmpty(textResult))
					{
						if (fileFromTopOfStack.FullPath == this.FilePathUIThread)
						{
							Dispatcher.Invoke(() =>
							{
								DisplayFilename(FilePathUIThread);
								SelectTab(2);
								TextPreview.Text = textResult;
								IsLoadingPreview = false;
							});
						}
						return;
					}
					else
						textResult = null;

					//-----------------
					//NOT SUPPORTED FILETYPE, RETURN DEFAULT ICON:
					//-----------------
					if (fileFromTopOfStack.FullPath == this.FilePathUIThread)
					{
						// Nothing readable: in a window the shell preview handler is tried.
						// Otherwise, if no image was shown earlier, an icon for the extension is
						// shown, or a no-preview message when none comes back.
						var fileTypeToDisplay = fileFromTopOfStack;
						Dispatcher.Invoke(() =>
						{
							if (IsInWindow)
							{
								TryToOpenInSFP(fileTypeToDisplay.FullPath);
							}
							else
							{
								if (image == null)
								{
									try
									{
										image = cIcon2.GetShellIconAsBitmapSource(fileTypeToDisplay.Extension, default(Alphaleonis.Win32.Filesystem.Shell32.FileAttributes), false, true);
										if (image != null)
										{
											DisplayImage(image, false);
										}
										else
										{
											DisplayAsError(Properties.Resources.Preview_NoPreview);
										}
									}
									catch (Exception ex)
									{
										Telemetry.TrackException(ex);
									}
								}
							}

							IsLoadingPreview = false; //preview finished
						});
					}
				}, CancellationToken.None, TaskCreationOptions.None, FactorySTA.MyStaPreview);
				//END newer better approach
			}
			catch (Exception ex)
			{
				Telemetry.TrackException(ex);
			}

		}

		#region Volume

		/// <summary>
		/// winmm call that returns the wave-out volume as two 16-bit channel values packed into one
		/// uint; IntPtr.Zero selects the default device.
		/// </summary>
		[DllImport("winmm.dll", EntryPoint = "waveOutGetVolume")]
		public static extern int waveOutGetVolume(IntPtr hwo, out uint dwVolume);

		/// <summary>
		/// Copies the system wave-out level into the player; any failure leaves the volume as it
		/// was.
		/// </summary>
		private void AdjustVolume()
		{
			try
			{
				uint volume = 0;
				PreviewControl.waveOutGetVolume(IntPtr.Zero, out volume);
				// Takes the low word of the wave-out volume and scales it to MediaElement's 0..1
				// range. Example: 0x8000 gives 32768 / 65535 ≈ 0.5. While M has muted, it is 0.
				ushort calcVol = (ushort)(volume & 0x0000FFFF);
				double vol = 0; //ALWAYS START AS ZERO!!!!!!!!!!
				vol = isMuted ? 0 : (double)calcVol / ushort.MaxValue;

				if (ME != null)
					ME.Volume = vol;
			}
			catch
			{
			}
		}

		#endregion

		#region Viewers

		/// <summary>
		/// Opens the file in the MediaElement on the UI thread, using the short 8.3 path as a file
		/// URI. Autoplay runs only in a window. On failure the error is logged and the player and
		/// its controls stay hidden.
		/// </summary>
		private void OpenAsVideo(FileFolderDataBase file)
		{
			Dispatcher.Invoke(() =>
			{
				try
				{
					DisplayFilename(file.FullPath);
					ME.Stop();
					ME.Close();
					sliProgress.Value = 0;

					string path = cHelper.GetShort83Path(file.FullPath).Replace("#", "%23");   //Media Element fix for pathws with #
					Uri uri = new Uri("file://" + path);
					ME.Source = uri;
					if (Melratra.Properties.Settings.Default.PreviewAutoplayMedia && IsInWindow)
					{
						IsMediaPlaying = true;
						ME.Play();

						timer?.Start();

						IsLoadingPreview = false;   //preview finished, now we can do new previews
					}
				}
				catch (Exception ex)
				{
					MyEventAggregator.LogException(ex.Message.ToString());
					return;
				}

				ME.Visibility = Visibility.Visible;
				SelectTab(0);
				MEControls.Visibility = Visibility.Visible;
			});
		}

		/// <summary>
		/// With UseNewPdfViewer, the first page is rendered on the calling background thread, the
		/// result is dropped if the selection has moved, and a null page shows the returned error
		/// text. The older viewer is just given the path on the UI thread. Either viewer is created
		/// once and reused.
		/// </summary>
		private void OpenAsPDF(FileFolderDataBase file, Size paneSize, DpiScale dpiScale)
		{
			if (Melratra.Properties.Settings.Default.UseNewPdfViewer)
			{
				int totalPages = 0;
				var firstPage = PdfimumViewer.LoadFirstPage(file.FullPath, paneSize, dpiScale, out totalPages, out var error);
				if (file.FullPath != FilePathUIThread)
					return;

				if (firstPage == null)
				{
					DisplayAsError(error);
					return;
				}

				Dispatcher.Invoke(() =>
				{
					SelectTab(0);
					if (pdfimumViewer == null)
					{
						pdfimumViewer = new PdfimumViewer();
						pdfViewerHolder.Content = pdfimumViewer;
					}
					pdfimumViewer.Visibility = Visibility.Visible;

					pdfimumViewer.PdfPath = file.FullPath;

					pdfimumViewer.TotalPages = totalPages;
					pdfimumViewer.ShowFirstPage(firstPage);

					IsLoadingPreview = false;
					DisplayFilename(file.FullPath);
				});

			}
			else
			{
				Dispatcher.Invoke(() =>
				{
					SelectTab(0);
					if (pdfViewer == null)
					{
						pdfViewer = new PdfViewer();
						pdfViewerHolder.Content = pdfViewer;
					}
					pdfViewer.Visibility = Visibility.Visible;

					pdfViewer.PdfPath = file.FullPath;
					DisplayFilename(file.FullPath);
					IsLoadingPreview = false;
				});
			}
		}

		/// <summary>
		/// Asks the shell for a 256 px image of FileToPreviewClone. With getIconIfNoThumbnail
		/// false, only an existing thumbnail is accepted, and it is cached in ThumbsDb with the
		/// file date; true passes BiggerSizeOnly and skips the cache. The image is frozen so the UI
		/// thread can use it, and any exception returns null.
		/// </summary>
		public BitmapSource ExtractBigShellThumbnail(bool getIconIfNoThumbnail = false, bool storeInLocalDb = true)
		{
			try
			{
				BitmapSource image = null;

				//big-thumbs 256 as they might really benefit from improved detail
				bool fail;
				image = cShellThumb.GetThumbnail(FileToPreviewClone.FullPath, out fail, 256, getIconIfNoThumbnail ? ThumbTypes.BiggerSizeOnly : ThumbTypes.ExistingThumbnailOnly);

				if (image == null)
					return null;

				if (image.CanFreeze)
					image.Freeze();

				if (!getIconIfNoThumbnail &
					storeInLocalDb)
				{
					ThumbsDb.Instance.StoreThumbInDb(FileToPreviewClone.FullPath, image, 256, FileToPreviewClone.FileDate.Ticks, FileToPreviewClone.IsFolder);
				}
				return image;
			}
			catch
			{

			}
			return null;
		}

		/// <summary>
		/// Decodes the file with the WPF codecs and shows it. A first pass reads frame 0 for size,
		/// aspect and EXIF orientation and returns false for anything the codecs reject. A second
		/// pass decodes the same stream into a BitmapImage, downscaled when resize is set. It
		/// returns true even when the path check prevented display.
		/// </summary>
		private bool LoadAndShowFullSizeImage(FileFolderDataBase item, DpiScale dpiScale, bool resize)
		{
			if (item == null || string.IsNullOrWhiteSpace(item.FullPath))
				return false;

			BitmapSource myimage;
			BitmapImage bi = new BitmapImage();
			string orientation = string.Empty;

			try
			{
				// Target size in device pixels, at least 256 DIPs per side. Example: a 400×300
				// grid at 150% gives 600×450.
				double width = Math.Max(this.grid.ActualWidth, 256) * dpiScale.PixelsPerDip;
				double height = Math.Max(this.grid.ActualHeight, 256) * dpiScale.PixelsPerDip;

				bool isSmallFile = false;		//fits quickly
				double aspectRatio = 1;		//if we resizing down, we could miss scaling in the final view, imagine a 9999 px width for example and only 500 displayed 

				using (Stream MemoryOfFile = File.Open(item.FullPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite))
				{
					try
					{
						//fail before readkng all the stream for nothing if image is gonna fail anyyway
						var decoder = BitmapDecoder.Create(MemoryOfFile, BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.OnLoad);
						var tmp = decoder.Frames[0];
						// An image smaller than the target on both axes is decoded at its own size
						// and later not stretched.
						if (tmp.PixelWidth < width && tmp.PixelHeight < height)
						{
							isSmallFile = true;
						}

						// Width over height; for example 4000×2000 gives 2.
						aspectRatio = (double)tmp.PixelWidth / (double)tmp.PixelHeight;

						BitmapMetadata bitmapMetadata = (BitmapMetadata)tmp.Metadata;
						if (bitmapMetadata != null)
						{
							orientation = UtilMetadata.GetMetadataText(bitmapMetadata, "Orientation");
						}
						decoder = null;
					}
					catch (Exception) //this fails if file is not image anyways
					{
						return false;
					}

					bi.BeginInit();

					bi.CacheOption = BitmapCacheOption.OnLoad; //not OnDemand, because then if the file gets disposed/removed midway we lose preview and show empty icon

					// Rewinds after the probe decode so BitmapImage reads from the start.
					MemoryOfFile.Seek(0, SeekOrigin.Begin);
					bi.StreamSource = MemoryOfFile;

					//if we need resizing to better fit
					if (resize && IsInWindowThreadSafe == false && !isSmallFile)
					{
						// Decodes to the pane's limiting side; only one dimension is set, so
						// aspect is kept. Example: a 600×450 target (ratio 1.33) with a 4000×2000
						// photo (ratio 2) sets DecodePixelWidth 600, and a 2000×4000 photo sets
						// DecodePixelHeight 450. Skipped in a window or for small files.
						double previewRatio = width / height;

						if (previewRatio < aspectRatio)
						{
							//width
							bi.DecodePixelWidth = (int)width;
						}
						else
						{
							//height
							bi.DecodePixelHeight = (int)height;
						}
					}

					//rotate...
					if (orientation == "3")
					{
						// EXIF orientations 3, 6 and 8 map to 180°, 90° and 270°; other values,
						// including the mirrored ones, are left as decoded.
						bi.Rotation = Rotation.Rotate180;
					}
					else if (orientation == "6")
					{
						bi.Rotation = Rotation.Rotate90;
					}

					if (orientation == "8")
					{
						bi.Rotation = Rotation.Rotate270;
					}

					bi.EndInit();

					// Resized images are rebuilt at the window's DPI by ChangeImageDPI; a
					// full-size load keeps the file's own DPI and sets
					// IsFullSizePreviewImageLoaded.
					if (resize)
					{
						myimage = BitmapHelper.ChangeImageDPI(bi, dpiScale.PixelsPerInchX);
						bi = null;
					}
					else
					{
						bi.Freeze();
						myimage = bi;
					}

					myimage.Freeze();
				}

				if (!resize)
				{
					IsFullSizePreviewImageLoaded = true;
				}

				bool clearImage = false;

				if (item.FullPath == this.FilePathUIThread)
				{
					// Stretches when the image was downscaled or StretchAllImagesInPreview is on;
					// clearImage is false here, so interpolation follows DisplayImage's own rules.
					DisplayImage(myimage, (resize && !isSmallFile) || Melratra.Properties.Settings.Default.StretchAllImagesInPreview, clearImage);
				}
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}

		#endregion

		/// <summary>
		/// Stops and hides the player and its controls before other content loads; the slider is
		/// reset even when ME is null.
		/// </summary>
		private void ClearMediaPlayer()
		{
			//we need to stop every MediaElement when a new content loads
			if (ME != null)
			{
				IsMediaPlaying = false;

				timer?.Stop();

				ME.Visibility = Visibility.Collapsed;
				MEControls.Visibility = Visibility.Collapsed;
				ME.Close();
			}

			sliProgress.Value = 0;
		}

		/// <summary>
		/// Callable from any thread: DPI conversion runs on the caller, then the UI update runs
		/// synchronously through the dispatcher at Background priority. Images larger than the
		/// viewport, or with forceStretch, fill it uniformly; smaller ones show at their own size.
		/// </summary>
		private void DisplayImage(BitmapSource image, bool forceStretch = true, bool showWithoutInterpolation = false)
		{
			if (image == null)
			{
				return;
			}

			// Only InteropBitmap sources are rebuilt at the window's DPI; other bitmaps are frozen
			// so the UI thread can use them.
			if (image.DpiX != _dpiScale.DpiScaleX)
			{
				try
				{
					var interopImage = image as InteropBitmap;
					if (interopImage != null)
						image = BitmapHelper.ChangeImageDPI(interopImage, _dpiScale.PixelsPerInchX);   //InteropBitmap.CopyPixels() : Can only read pixel data from bitmaps of type Image
					if (image.CanFreeze)
						image.Freeze();
				}
				catch
				{
				}
			}

			Dispatcher.Invoke(() =>
			{
				try
				{
					// Clear(false) resets the other views but keeps FilePathUIThread, which
					// DisplayFilename reads next.
					Clear(false);

					DisplayFilename(FilePathUIThread);

					if (forceStretch || image.Width > scrollViewer.ActualWidth || image.Height > scrollViewer.ActualHeight)
					{
						PreviewImage.Width = double.NaN;
						PreviewImage.Height = double.NaN;
						PreviewImage.Stretch = Stretch.Uniform;
					}
					else
					{
						PreviewImage.Width = image.Width;
						PreviewImage.Height = image.Height;
						PreviewImage.Stretch = Stretch.None;
					}

					// Images of at most 128×128 pixels, PreviewSmoothInterpolate off, or
					// showWithoutInterpolation select nearest-neighbor; everything else uses
					// low-quality smoothing.
					if ((image.PixelWidth <= 128 && image.PixelHeight <= 128) || (!Melratra.Properties.Settings.Default.PreviewSmoothInterpolate) || showWithoutInterpolation)
					{
						RenderOptions.SetBitmapScalingMode(PreviewImage, BitmapScalingMode.NearestNeighbor);
					}
					else
					{
						RenderOptions.SetBitmapScalingMode(PreviewImage, BitmapScalingMode.LowQuality);
					}

					FirstFileInCollection = image;

					IsLoadingPreview = false;   //preview finished, now we can do new previews
				}
				catch (Exception)
				{
				}

				// Runs even if the block above threw, so the image tab is selected either way.
				PreviewImageControls.Visibility = Visibility.Visible;
				SelectTab(0);
			}, System.Windows.Threading.DispatcherPriority.Background);
		}

		/// <summary>
		/// For .jpg files in any letter case, reads GPS columns from the shell property system by
		/// fixed column IDs. The column stored as Latitude is read first, and the others only if it
		/// is non-blank. On success the values go to GPSInfoCurrent and the GPS button is shown on
		/// the main thread. Errors are ignored.
		/// </summary>
		private void TryGetGPS(string path)
		{
			try
			{
				if (Path.GetExtension(path).ToLower() == ".jpg")
				{
					using (ShellBrowser browser = new ShellBrowser(path))
					{
						cGPSInfo gps = new cGPSInfo();

						gps.Latitude = browser.GetColumnText(new SHCOLUMNID(new Guid("8727CFFF-4868-4EC6-AD5B-81B98521D1AB"), 100), false);
						if (!string.IsNullOrWhiteSpace(gps.Latitude))    //only requesting latitude. if not exists, then no more extraction
						{
							gps.Longitude = browser.GetColumnText(new SHCOLUMNID(new Guid("C4C4DBB2-B593-466B-BBDA-D03D27D5E43A"), 100), false);
							gps.Altitude = browser.GetColumnText(new SHCOLUMNID(new Guid("827EDB4F-5B73-44A7-891D-FDFFABEA35CA"), 100), false);

							gps.LatNS = browser.GetColumnText(new SHCOLUMNID(new Guid("029C0252-5B86-46C7-ACA0-2769FFC8E3D4"), 100), false);
							gps.LongEW = browser.GetColumnText(new SHCOLUMNID(new Guid("33DCF22B-28D5-464C-8035-1EE9EFD25278"), 100), false);

							gps.IsValid = true;

							this.GPSInfoCurrent = gps;

							DispatcherHelper.RunOnMainThread(() =>
							{
								GPSButton.Visibility = Visibility.Visible;
							});
						}
					}
				}
			}
			catch { }

			return;
		}

		/// <summary>
		/// Shows a message in the text tab and ends loading; it goes through the dispatcher, so
		/// background code may call it.
		/// </summary>
		private void DisplayAsError(string error)
		{
			Dispatcher?.Invoke(() =>
			{
				DisplayFilename(FilePathUIThread);
				SelectTab(2);
				TextPreview.Text = error;
				IsLoadingPreview = false;
			});
		}

		//NO DIRECT LINK/ORIENTATION shortcoming as it will read the exif...
		private bool PreviewFullSizeImage(bool previewsuccessfull, FileFolderDataBase item)
		{
			if (item == null || string.IsNullOrWhiteSpace(item.FullPath))
				return false;

			ImageSource myimage;
			BitmapSource tmp;
			BitmapImage bi = new BitmapImage();
			string orientation = string.Empty;

			try
			{
				using (Stream MemoryOfFile = File.Open(item.FullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					/*fail before readkng all the stream for nothing if image is gonna fail anyyway*/
					try
					{
						MemoryOfFile.Seek(0, SeekOrigin.Begin);
						var decoder = BitmapDecoder.Create(MemoryOfFile, BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.OnLoad);
						tmp = decoder.Frames[0];

						BitmapMetadata bitmapMetadata = (BitmapMetadata)tmp.Metadata;
						orientation = UtilMetadata.GetMetadataText(bitmapMetadata, "Orientation");
					}
					catch
					{
						return false;
					}
				}

				// A missing orientation or 1 means no rotation.
				if (String.IsNullOrEmpty(orientation) || orientation == "1")
				{
					myimage = tmp;
				}
				else
				{
					// Same mapping as LoadAndShowFullSizeImage: 3 is 180°, 6 is 90°, 8 is 270°;
					// any other value gets a 0° transform.
					TransformedBitmap tb = new TransformedBitmap();
					tb.BeginInit();
					tb.Source = tmp;
					RotateTransform transform = new RotateTransform(0);
					if (orientation == "3")
					{
						transform = new RotateTransform(180);
					}
					else if (orientation == "6")
					{
						transform = new RotateTransform(90);
					}

					if (orientation == "8")
					{
						transform = new RotateTransform(270);
					}
					tb.Transform = transform;
					myimage = tb;
					tb.EndInit();

				}

				// Frozen before crossing to the UI thread.
				if (myimage.CanFreeze)
				{
					myimage.Freeze();
				}

				if (PreviewStack.Count == 0)
				{
					Dispatcher.Invoke(() =>
					{
						//use dispatcher for operations that change UI stuff
						try
						{
							FirstFileInCollection = myimage;
						}
						catch //image corrupted/unsupported
						{
							try
							{
								PreviewImage.Dispatcher.BeginInvoke(new Action(() =>
								{
									ImageSource tempimage = myimage;
								}));
							}
							catch { }
						}

						PreviewImageControls.Visibility = Visibility.Visible;
						SelectTab(0);

						try
						{
							//GPS
							if (Alphaleonis.Win32.Filesystem.Path.GetExtension(item.FullPath).ToLowerInvariant() == ".jpg")
							{
								if (item.Metadata == null)
								{
									item.Metadata = UtilMetadata.GetMeta(item.FullPath);
								}

								cMetadataImage metadata = (cMetadataImage)item.Metadata;

								if (metadata != null && metadata.GPSInfo != null && metadata.GPSInfo.IsValid)
								{
									GPSButton.Visibility = Visibility.Visible;
								}
							}
						}
						catch { }


					}, System.Windows.Threading.DispatcherPriority.Background);
				}
			}
			catch
			{
				return false;
			}

			return true;
		}

		#region ShellFilePreview

		/// <summary>
		/// Shows the shell preview host and hands it the path; SFP_LoadPreview switches to its tab
		/// once the load is reported. Does nothing before InitSFP, and a blank path only shows the
		/// host.
		/// </summary>
		private void TryToOpenInSFP(string mypath)
		{
			if (SFP == null)
				return;

			IsLoadingPreview = true;

			//shell file preview
			try
			{
				FormsHostHolder.Visibility = Visibility.Visible;

				IsLoadingPreview = false;

				//only do it after sfp is already initialized
				if (!string.IsNullOrWhiteSpace(mypath))
				{
					SFP.Path = mypath;
				}

				DisplayFilename(FilePathUIThread);
			}
			catch { }

			IsLoadingPreview = false;
		}

		/// <summary>
		/// Ignores loads for any path other than the current request.
		/// </summary>
		private void SFP_LoadPreview(object sender, LoadPreviewEventArgs e)
		{
			if (SFP.Path == FilePathUIThread)
			{
				DisplayFilename(FilePathUIThread);
				FormsHost.Visibility = Visibility.Visible;
				IsLoadingPreview = false;
				SelectTab(1);
			}
		}

		#endregion

		#region OPEN AS TEXT
		/// <summary>
		/// Fills the text view. A folder lists its entries, or the empty watermark when there are
		/// none. A file shows ReadAsTextAsync's output, with the failure message replacing null or
		/// empty. TextPreview is touched directly, so this must start on the UI thread.
		/// </summary>
		private async Task<bool> OpenAsTextAsync(FileFolderDataBase item)
		{
			if (item.IsFolder) //impossible?
			{
				try
				{
					string[] names = Alphaleonis.Win32.Filesystem.Directory.GetFileSystemEntries(item.FullPath);
					if (names.Length == 0)
						TextPreview.Text = Properties.Resources.Watermark_Empty;
					else
						TextPreview.Text = string.Join(Environment.NewLine, names);
				}
				catch
				{
					TextPreview.Text = Properties.Resources.Preview_LoadAsTextFailed;
				}
			}
			else
			{
				var text = await ReadAsTextAsync(item);
				// The assignment inside the condition first maps null to the failure text; an
				// empty string is then mapped to the same text.
				if ((text = text ?? Properties.Resources.Preview_LoadAsTextFailed) == string.Empty)
					text = Properties.Resources.Preview_LoadAsTextFailed;

				TextPreview.Text = text;
			}

			return true;
		}

		/// <summary>
		/// Reads at most 10000 characters, or PreviewTextMaxLength for Pro, through
		/// ReadFileContentAsync. A result of exactly the limit gets a note giving the limit in
		/// thousands (10000 shows 10). Empty content becomes the empty-file text, null returns
		/// empty, and an exception returns the failure text plus its message.
		/// </summary>
		private async Task<string> ReadAsTextAsync(FileFolderDataBase item)
		{
			string output = "";
			try
			{
				var maxLength = 1000 * 10;  //10000 characters default
				if (Melratra.Properties.Settings.Default.IsPro)
				{
					maxLength = Melratra.Properties.Settings.Default.PreviewTextMaxLength;
				}
				var text = await cHelperFiles.ReadFileContentAsync(item.FullPath, maxLength, "", "\r");
				if (text == null)
					return string.Empty;
				if (text.Length == maxLength)
				{
					text = text + Environment.NewLine + Environment.NewLine + string.Format(Properties.Resources.Preview_TextTrimmed, maxLength / 1000);
				}
				else if (text.Length == 0)
				{
					text = Properties.Resources.Preview_EmptyFile;
				}

				return text;
			}
			catch (Exception ex)
			{
				return Properties.Resources.Preview_LoadAsTextFailed + Environment.NewLine + ex.Message;
			}
		}
		#endregion OPEN AS TEXT

		#region Image-Preview Controls
		/// <summary>
		/// Fit keeps the whole image visible inside the viewer.
		/// </summary>
		private void optPreviewFit_Click(object sender, RoutedEventArgs e)
		{
			PreviewImage.Stretch = Stretch.Uniform;
		}

		/// <summary>
		/// Fill covers the whole area and may crop an edge.
		/// </summary>
		private void optPreviewFill_Click(object sender, RoutedEventArgs e)
		{
			PreviewImage.Stretch = Stretch.UniformToFill;
		}

		private void optPreview1to1_Click(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// 1:1 resets zoom and shows the image at its decoded size.
		/// </summary>
		private void optPreview1to1_Checked(object sender, RoutedEventArgs e)
		{
			scaleTransform.ScaleX = 1;
			scaleTransform.ScaleY = 1;
			PreviewImage.Stretch = Stretch.None;
		}
		#endregion Image-Preview Controls

		#region VLC MediaElement viewer
		/// <summary>
		/// Plays a file in the MediaElement through its short 8.3 path and starts the timer; errors
		/// are logged.
		/// </summary>
		private void TryOpenAsGIF(string LongFileName)
		{
			try
			{
				string path = cHelper.GetShort83Path(LongFileName);
				Uri uri = new Uri("file://" + path);
				ME.Source = uri;

				IsMediaPlaying = true;
				timer?.Start();
				ME.Play();
			}
			catch (Exception ex)
			{
				MyEventAggregator.LogException(ex.Message.ToString());
			}
		}
		#endregion

		#region VLC Media Player Controls

		#region Playback Events
		private void BTNPlay_Click(object sender, RoutedEventArgs e)
		{
			VideoPlay();
		}

		/// <summary>
		/// Within 0.3 s of the end, rewinds to 0 before playing. Example: at 59.8 s of a 60 s clip,
		/// playback starts again from the beginning.
		/// </summary>
		private void VideoPlay()
		{
			try
			{
				if (ME.NaturalDuration.HasTimeSpan && Math.Abs(ME.NaturalDuration.TimeSpan.TotalSeconds - ME.Position.TotalSeconds) < 0.300)
				{
					ME.Position = new TimeSpan(0);          //rewind if reached the end
				}

				IsMediaPlaying = true;
				ME.Play();
			}
			catch
			{
			}
		}

		private void BTNPause_Click(object sender, RoutedEventArgs e)
		{
			VideoPause();
		}

		private void VideoPause()
		{
			try
			{
				IsMediaPlaying = false;
				ME.Pause();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Keeps the slider's relative position once the real duration is known. Example: a slider
		/// at 30 of 100 (0.3) on a 200 s file sets Maximum 200 and Value 60, then seeks to 60 s. A
		/// zero value skips the step.
		/// </summary>
		private void MovePlaybackHeadToSliderValue()         //preloads the video and then jumps to a desired point
		{
			if (sliProgress.Value != 0)
			{
				double progr = sliProgress.Value / sliProgress.Maximum;
				if (ME.NaturalDuration.HasTimeSpan)
				{
					sliProgress.Maximum = ME.NaturalDuration.TimeSpan.TotalSeconds;
					sliProgress.Value = sliProgress.Maximum * progr;
					ME.Position = TimeSpan.FromSeconds(sliProgress.Maximum * progr);
				}
			}
		}

		/// <summary>
		/// When not meant to play, briefly plays and pauses so the media loads. Then it restores
		/// the slider position, starts the timer and applies the system volume.
		/// </summary>
		private void ME_MediaOpened(object sender, RoutedEventArgs e)
		{
			PreviewImageControls.Visibility = Visibility.Visible;

			if (!IsMediaPlaying)   //play to load
				ME.Play();

			MovePlaybackHeadToSliderValue();

			if (!IsMediaPlaying)
				ME.Pause();

			timer?.Start();

			AdjustVolume();
		}

		private void ME_MediaEnded(object sender, RoutedEventArgs e) //IMPORTANT: breaks down if video is corrupted as it can't get to end of playback!
		{
			// GIFs are replayed by seeking and calling Play again; other media clear
			// IsMediaPlaying, so the timer and the P key see playback as stopped.
			if (FileToPreviewClone == null)
				return;

			if (FileToPreviewClone.FileType == "gif")
			{
				//Workaround: force loop gif with this hack
				ME.Position = new System.TimeSpan(0, 0, 0, 10);
				ME.Play();
			}
			else
				IsMediaPlaying = false;
		}
		#endregion

		#endregion

		#region Text Viewer

		private void OpenAsTextBtn_Click(object sender, RoutedEventArgs e)
		{
			OpenCurrentAsText();
		}

		/// <summary>
		/// Empties SFP's path, then fills the text view for the cloned item; the returned task is
		/// not awaited.
		/// </summary>
		private void OpenCurrentAsText()
		{
			if (SFP != null)
			{
				SFP.Path = "";
			}
			OpenAsTextAsync(this.FileToPreviewClone);
		}

		#endregion

		#region Picture Info/Metadata Viewer

		/// <summary>
		/// Converts the stored strings to decimal degrees, makes them negative for S or W, and
		/// forces a dot as decimal separator. It then opens the map service selected by
		/// UseGoogleMaps at zoom 15 through Process.Start; the alternative form also labels the pin
		/// with the file name, underscores turned to spaces. Example: 48;51;24 with N gives
		/// 48.8567.
		/// </summary>
		private void GPSButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (GPSInfoCurrent != null)
				{
					var Lat = ConvertDegreeAngleToDouble(GPSInfoCurrent.Latitude);
					var Long = ConvertDegreeAngleToDouble(GPSInfoCurrent.Longitude);
					var LatRef = GPSInfoCurrent.LatNS;
					var LongRef = GPSInfoCurrent.LongEW;

					string latString = Lat.ToString().Replace(",", ".");
					if (LatRef == "S")
					{
						latString = "-" + latString;
					}

					string longString = Long.ToString().Replace(",", ".");
					if (LongRef == "W")
					{
						longString = "-" + longString;
					}

					if (Melratra.Properties.Settings.Default.UseGoogleMaps)
					{
						Process.Start("https://www.google.com/maps/?z=15&t=h&q=" + latString + "," + longString);  //note: Google "t=h" = "hybrid" = aerial/satellite
					}
					else
					{
						Process.Start("http://bing.com/maps/default.aspx?cp=" + latString + "~" + longString + "&style=o&lvl=15&sp=point." + latString + "_" + longString + "_" + FileToPreview.FileName.Replace("_", " "));
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Open Maps failed");
				MyEventAggregator.LogError2(Melratra.Properties.Resources.MSG_E_OpenMaps, "");
			}
		}

		/// <summary>
		/// Expects degrees;minutes;seconds. Degrees and minutes parse with the current culture,
		/// seconds with the invariant culture, and a part that fails to parse counts as 0. Fewer
		/// than three parts throw, which GPSButton_Click catches and reports. Example: 10;30;36
		/// gives 10 + 0.5 + 0.01 = 10.51.
		/// </summary>
		public double ConvertDegreeAngleToDouble(string coordinates)	//from Exif metadata string
		{
			double degrees = 0, minutes = 0, seconds = 0;
			var coor_split = coordinates.Split(';');
			if (coor_split == null)
				return 0;

			double.TryParse(coor_split[0], out degrees);
			double.TryParse(coor_split[1], out minutes);
			double.TryParse(coor_split[2], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out seconds);

			return degrees + (minutes / 60) + (seconds / 3600);
		}

		#endregion Picture Info/Metadata Viewer

		private void TabActiveX_MouseUp(object sender, MouseButtonEventArgs e)		//to fix preview not showing when mouse is moved out
		{
			if (FileToPreviewClone == null)
				return;

			PreviewImageLastLoaded = String.Empty;

			// Clears PreviewImageLastLoaded and reopens the cloned item in the shell preview.
			var file = FileToPreviewClone; //dont pass direct reference in case <public FileFolderDataBase FileToPreviewClone> gets modified while thread runs
			TryToOpenInSFP(file.FullPath);
		}

		private void TabText_MouseUp(object sender, MouseButtonEventArgs e)
		{
			// Clears PreviewImageLastLoaded and reloads the cloned item into the text view.
			PreviewImageLastLoaded = String.Empty;

			OpenCurrentAsText();
		}

		private void ImagePreviewBtn_MouseUp(object sender, MouseButtonEventArgs e)
		{
			// Goes through LoadImage without reload, so nothing happens while the item is still
			// the current request.
			PreviewImageLastLoaded = String.Empty;

			LoadPreviewOfClonedFile(false);
		}

		internal void LoadPreviewOfClonedFile(bool reload)		//very useful overload
		{
			// reload true bypasses LoadImage's same-path check; a null clone is ignored.
			LoadImage(FileToPreviewClone, reload);
		}

		private void thisPreviewControl_SizeChanged(object sender, SizeChangedEventArgs e)
		{
		}

		/// <summary>
		/// Callers use index 0 for image, media and PDF, 1 for the shell preview and 2 for the text
		/// view; keyboard focus moves to the selected tab item.
		/// </summary>
		private void SelectTab(int i)
		{
			tabControl.SelectedIndex = i;
			var item = tabControl.Items[i];
			Keyboard.Focus(item as IInputElement);
		}

		#region IsPreviewEnabledProperty

		/// <summary>
		/// Turning it on force-reloads the cloned item, which is needed because LoadImage records
		/// the path but returns early while disabled; turning it off clears fully.
		/// </summary>
		public static readonly DependencyProperty IsPreviewEnabledProperty =
			DependencyProperty.Register("IsPreviewEnabled", typeof(bool), typeof(PreviewControl),
			new PropertyMetadata(OnPreviewEnabledChanged));

		public bool IsPreviewEnabled
		{
			get { return (bool)GetValue(IsPreviewEnabledProperty); }
			set { SetValue(IsPreviewEnabledProperty, value); }
		}

		private static void OnPreviewEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue != null && (bool)e.NewValue == true)
				((PreviewControl)d).LoadPreviewOfClonedFile(true);
			else
				((PreviewControl)d).Clear();
		}

		#endregion

		#region ZoomFactor

		/// <summary>
		/// Integer zoom applied to scaleTransform by the wheel handler; each new item resets it to
		/// 1.
		/// </summary>
		public static readonly System.Windows.DependencyProperty ZoomFactorProperty =
			System.Windows.DependencyProperty.Register("ZoomFactor", typeof(int), typeof(PreviewControl),
			new PropertyMetadata(1));

		public int ZoomFactor
		{
			get { return (int)GetValue(ZoomFactorProperty); }
			set { SetValue(ZoomFactorProperty, value); }
		}

		#endregion

		/// <summary>
		/// Defaults to true until Loaded clears it; set while the task works and cleared by
		/// whichever display path finishes.
		/// </summary>
		public static readonly System.Windows.DependencyProperty IsLoadingPreviewProperty =
			System.Windows.DependencyProperty.Register("IsLoadingPreview", typeof(bool), typeof(PreviewControl),
			new PropertyMetadata(true));

		public bool IsLoadingPreview
		{
			get { return (bool)GetValue(IsLoadingPreviewProperty); }
			set { SetValue(IsLoadingPreviewProperty, value); }
		}

		/// <summary>
		/// On a triple click, selects the line around the caret. The start is just after the last
		/// CRLF, or LF, before the caret, with leading carriage returns skipped; the end is the
		/// next CRLF or the end of the text.
		/// </summary>
		private void TextPreview_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)     //Select line on triple-click
		{
			if (e.ClickCount == 3)
			{
				TextBox textBox = (TextBox)sender;
				try
				{
					if (!string.IsNullOrEmpty(textBox.Text))
					{
						// Example: for the text ab CR LF cd with the caret at 4, the CRLF is found
						// at 2, so the line starts at 4.
						int lineStart = textBox.Text.LastIndexOf(Environment.NewLine, textBox.CaretIndex) != -1 ? textBox.Text.LastIndexOf(Environment.NewLine, textBox.CaretIndex) + Environment.NewLine.Length : textBox.Text.LastIndexOf("\n", textBox.CaretIndex) + 1;
						int currentLineIndex = textBox.GetLineIndexFromCharacterIndex(textBox.CaretIndex);
						int currentLineLength = textBox.GetLineLength(currentLineIndex);
						int lineEnd;

						textBox.SelectionStart = lineStart;
						textBox.SelectionLength = currentLineLength;

						//remove \r
						for (int i = 0; i < textBox.SelectedText.Length; i++)
						{
							if (textBox.SelectedText[i] != '\r')
							{
								break;
							}
							lineStart++;
						}

						//get End
						lineEnd = textBox.Text.IndexOf("\n", lineStart);
						lineEnd = textBox.Text.IndexOf(Environment.NewLine, lineStart);

						//assign
						if (lineEnd == -1)
						{
							textBox.SelectionLength = textBox.Text.Length - lineStart;
						}
						else
						{
							textBox.SelectionLength = lineEnd - lineStart;
						}
					}
				}
				catch (Exception ex)
				{
					Telemetry.TrackException(ex);
				}
			}
		}

		/// <summary>
		/// Opens the shell context menu for the cloned item's path at the current cursor position.
		/// </summary>
		private void scrollViewer_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			var path = FileToPreviewClone?.FullPath;

			var paths = new StringCollection
			{
				path
			};

			JamShellContextMenu.OpenShellContextMenu(paths, System.Windows.Forms.Control.MousePosition, null);
		}

		/// <summary>
		/// Media keys apply only when a source with a known duration is loaded, and the method then
		/// returns. Left/J and Right/L seek, Ctrl with Left/J jumps to 0, P/K toggle play, M mutes,
		/// comma and period step 1/30 s, and digits 0 to 9 jump to tenths. Otherwise the keys flip
		/// PDF pages or scroll the text view.
		/// </summary>
		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);

			if (ME != null)
				if (ME.Source != null)
				{
					if (ME.NaturalDuration.HasTimeSpan)
					{
						var maxSeconds = ME.NaturalDuration.TimeSpan.TotalSeconds;

						if (Melratra.Properties.Settings.Default.MediaJumpToPercentages)
						{
							// Example: a 200 s file with MediaJumpPercent 5 jumps 10 s. A backward
							// target below 0 clamps to 0; a forward target at or past the end is
							// ignored.
							var percentageAsSeconds = maxSeconds * Melratra.Properties.Settings.Default.MediaJumpPercent / 100;

							if (e.Key == Key.Left || e.Key == Key.J)
							{
								var target = ME.Position.TotalSeconds - percentageAsSeconds;
								if ((target < 0) || (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) == true))
								{
									ME.Position = TimeSpan.FromSeconds(0);
								}
								else
								{
									ME.Position = TimeSpan.FromSeconds(target);
								}
							}
							else if (e.Key == Key.Right || e.Key == Key.L)
							{
								var target = ME.Position.TotalSeconds + percentageAsSeconds;
								if (target < maxSeconds)
								{
									ME.Position = TimeSpan.FromSeconds(target);
								}
							}

						}
						else    //seconds still
						{
							if (e.Key == Key.Left || e.Key == Key.J)
							{
								var target = ME.Position.TotalSeconds - Melratra.Properties.Settings.Default.MediaJumpSecondsBack;
								if ((target < 0) || (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) == true))
								{
									ME.Position = TimeSpan.FromSeconds(0);
								}
								else
								{
									ME.Position = TimeSpan.FromSeconds(target);
								}
							}
							else if (e.Key == Key.Right || e.Key == Key.L)
							{
								var target = ME.Position.TotalSeconds + Melratra.Properties.Settings.Default.MediaJumpSecondsForward;
								if (target < maxSeconds)
								{
									ME.Position = TimeSpan.FromSeconds(target);
								}
							}
						}

						if (e.Key == Key.P || e.Key == Key.K)
						{
							if (IsMediaPlaying)
							{
								VideoPause();
							}
							else
							{
								VideoPlay();
							}
						}
						else if (e.Key == Key.M)
						{
							// The mute state is kept in isMuted and on the player; AdjustVolume
							// re-reads the system level only while playing.
							isMuted = !isMuted;
							ME.IsMuted = isMuted;
							if (IsMediaPlaying)
							{
								AdjustVolume();
							}

						}
						else if (e.Key == Key.OemComma)	//previous frame
						{
							// Steps back a fixed 1/30 s, about 33 ms, clamped at 0.
							var target = ME.Position.TotalSeconds - (1 / 30.0);
							if (target < 0)
							{
								ME.Position = TimeSpan.FromSeconds(0);
							}
							else
							{
								ME.Position = TimeSpan.FromSeconds(target);
							}
						}
						else if (e.Key == Key.OemPeriod)	//next frame
						{
							var target = ME.Position.TotalSeconds + (1 / 30.0);
							if (target < maxSeconds)
							{
								ME.Position = TimeSpan.FromSeconds(target);
							}
						}
						else if (e.Key == Key.D0 || e.Key == Key.NumPad0)
						{
							ME.Position = TimeSpan.FromSeconds(0);
						}
						else if (e.Key == Key.D1 || e.Key == Key.NumPad1)
						{
							ME.Position = TimeSpan.FromSeconds(maxSeconds * 0.1);
						}
						else if (e.Key == Key.D2 || e.Key == Key.NumPad2)
						{
							ME.Position = TimeSpan.FromSeconds(maxSeconds * 0.2);
						}
						else if (e.Key == Key.D3 || e.Key == Key.NumPad3)
						{
							// Example: key 3 on a 120 s file seeks to 36 s.
							ME.Position = TimeSpan.FromSeconds(maxSeconds * 0.3);
						}
						else if (e.Key == Key.D4 || e.Key == Key.NumPad4)
						{
							ME.Position = TimeSpan.FromSeconds(maxSeconds * 0.4);
						}
						else if (e.Key == Key.D5 || e.Key == Key.NumPad5)
						{
							ME.Position = TimeSpan.FromSeconds(maxSeconds * 0.5);
						}
						else if (e.Key == Key.D6 || e.Key == Key.NumPad6)
						{
							ME.Position = TimeSpan.FromSeconds(maxSeconds * 0.6);
						}
						else if (e.Key == Key.D7 || e.Key == Key.NumPad7)
						{
							ME.Position = TimeSpan.FromSeconds(maxSeconds * 0.7);
						}
						else if (e.Key == Key.D8 || e.Key == Key.NumPad8)
						{
							ME.Position = TimeSpan.FromSeconds(maxSeconds * 0.8);
						}
						else if (e.Key == Key.D9 || e.Key == Key.NumPad9)
						{
							ME.Position = TimeSpan.FromSeconds(maxSeconds * 0.9);
						}
						//progr-bar - FASTER WAY:
						sliProgress.Value = ME.Position.TotalSeconds;

						// Media keys end here; the PDF and text keys below act only when no timed
						// media is loaded.
						return;
					}
				}

			//PDF Pages
			if (e.Key == Key.Left || e.Key == Key.PageUp)
			{
				// Ignored when the newer PDF viewer was never created or is collapsed.
				PdfPageFlipIfPdfLoaded(-1);
			}
			else if (e.Key == Key.Right || e.Key == Key.PageDown)
			{
				PdfPageFlipIfPdfLoaded(1);
			}

			//text viewer
			if (tabControl.SelectedIndex == 2)
			{
				// The TextBox's inner ScrollViewer is found in its visual tree; without one the
				// keys are ignored.
				var tbvSViewer = cHelper.FindVisualChildren<ScrollViewer>(TextPreview).FirstOrDefault();
				if (tbvSViewer == null)
					return;

				if (e.Key == Key.PageUp)
				{
					tbvSViewer.PageUp();
				}
				else if (e.Key == Key.PageDown)
				{
					tbvSViewer.PageDown();
				}
				else if (e.Key == Key.Down)
				{
					tbvSViewer.LineDown();
				}
				else if (e.Key == Key.Up)
				{
					tbvSViewer.LineUp();
				}
			}
		}

		#region PDF previewer

		#region IsFullSizePreviewImageLoadedProperty

		/// <summary>
		/// Set by a non-resized LoadAndShowFullSizeImage and reset for each item in LoadImage; the
		/// wheel handler checks it so the full-resolution load happens once.
		/// </summary>
		public static readonly System.Windows.DependencyProperty IsFullSizePreviewImageLoadedProperty =
			System.Windows.DependencyProperty.Register("IsFullSizePreviewImageLoaded", typeof(bool), typeof(PreviewControl),
			new PropertyMetadata(false));

		public bool IsFullSizePreviewImageLoaded
		{
			get { return (bool)GetValue(IsFullSizePreviewImageLoadedProperty); }
			set { SetValue(IsFullSizePreviewImageLoadedProperty, value); }
		}

		#endregion

		//mouse wheel scroll page
		internal void PdfPageFlipIfPdfLoaded(int direction)
		{
			// A positive direction goes to the next page, a negative one to the previous page, and
			// zero does nothing; only the newer viewer pages this way.
			if (pdfimumViewer == null || pdfimumViewer.Visibility == Visibility.Collapsed)
				return;

			//flip page
			if (direction > 0)
			{
				pdfimumViewer.LoadNextPage();
			}
			else if (direction < 0)
			{
				pdfimumViewer.LoadPrevPage();
			}
		}

		#endregion
	}
}
