/*
 * Singleton that routes preview requests to the program chosen in Settings.Default.PreviewProgram.
 * Seer and QuickLook are driven through their adapters, while any other choice uses a
 * WindowPreview that is created lazily and then reused. PreviewToggle shows or closes the preview.
 * PreviewShowIfAlredyOpen only updates a preview that is already open. PreviewCloseIfAlredyOpen
 * and Terminate close it.
 */
using System.Windows;
using System.Windows.Controls;
using Vanara.PInvoke;
using Melratra.Properties;
using Melratra.Helpers;
using Vanara.Extensions;

namespace Melratra {
	public sealed class PreviewWindowManager {

		/// <summary>
		/// The static constructor runs once, before the first access, so Instance never returns
		/// null.
		/// </summary>
		public static readonly PreviewWindowManager instance;
		private WindowPreview windowPreview;
		public static PreviewWindowManager Instance
		{
			get
			{
			    return instance;
			}
		}
	    static PreviewWindowManager() {
	        instance = new PreviewWindowManager();
	    }
		private PreviewWindowManager() {
		}

		/// <summary>
		/// With Seer this always shows the file and never closes it. Otherwise it closes when the
		/// built-in window is visible or QuickLook is chosen and open, and shows in every other
		/// case.
		/// </summary>
		internal void PreviewToggle(FileFolderData ffd, object FLBParent) {
			if(PreviewPrograms.Seer == Settings.Default.PreviewProgram) {
				SeerAdapter.ShowPreview(ffd.FullPath);
				return;
			}

			if ( (windowPreview?.IsVisible == true) 
				|| ( (PreviewPrograms.QuickLook == Settings.Default.PreviewProgram) && QuickLookAdapter.IsQuickLookOpen()) ) {
				PreviewClose();
			} else {
				PreviewShow(ffd, FLBParent);
			}
		}
		/// <summary>
		/// Never opens a preview: each branch forwards the item only when the chosen program's
		/// window is already visible.
		/// </summary>
		internal void PreviewShowIfAlredyOpen(FileFolderDataBase ffd, DependencyObject objParent) {
			if (PreviewPrograms.Seer == Settings.Default.PreviewProgram) {
				if(SeerAdapter.IsSeerVisible()) {
					SeerAdapter.ShowPreview(ffd.FullPath);
				}
				return;
			}

			if( (PreviewPrograms.QuickLook == Settings.Default.PreviewProgram) && QuickLookAdapter.IsQuickLookOpen()) {
				QuickLookAdapter.SendMessage("QuickLook.App.PipeMessages.Invoke", ffd.FullPath);
			} else if (windowPreview?.IsVisible == true) {
				this.PreviewShow(ffd, objParent);
			}
		}
		internal void PreviewCloseIfAlredyOpen() {
			if (PreviewPrograms.QuickLook == Settings.Default.PreviewProgram) {
				PreviewClose();
			} else if (PreviewPrograms.Seer == Settings.Default.PreviewProgram) {
				PreviewClose();
			} else {
				windowPreview?.Close();
			}
		}
		private void PreviewShow(FileFolderDataBase ffd, object objParent) {
			// The tip is logged once because the flag is then cleared. This happens before the
			// null check, so even a null ffd uses up the tip.
			if (PreviewPrograms.OC == Settings.Default.PreviewProgram && Settings.Default.TipPreview) {
				MyEventAggregator.LogMessage2(Resources.TIP_PreviewZoom);
				Settings.Default.TipPreview = false;
			}
			if (ffd == null)
				return;
			

			if (PreviewPrograms.QuickLook == Settings.Default.PreviewProgram) {
				QuickLookAdapter.SendMessage("QuickLook.App.PipeMessages.Invoke", ffd.FullPath);
				return;
			}

			if (windowPreview == null)
				windowPreview = new WindowPreview();
			// The cached window is kept rather than replaced, so while preventClose stays false or
			// isInOnClosing stays true every call returns here.
			if (windowPreview.preventClose == false || windowPreview.isInOnClosing == true)
				return;

			windowPreview.Show();
			if (windowPreview.WindowState == WindowState.Minimized)
				windowPreview.WindowState = WindowState.Normal;
			// Loaded comes after Show returns, and the control drops a file given before it;
			// the first show lets it run first.
			if (!windowPreview.previewControl.IsLoaded)
				DispatcherHelper.FlushDispatcher(windowPreview);
			windowPreview.previewControl.LoadPreviewForce(ffd);


			// A ColumnsUserControlBase parent contributes its current list box, and a FilesListBox
			// is used directly; any other parent leaves FLBParent unchanged.
			if (objParent is ColumnsUserControlBase) {
				ColumnsUserControlBase cucs2 = objParent as ColumnsUserControlBase;
				windowPreview.previewControl.FLBParent = cucs2.CurrentFilesListBox;
			}
			if (objParent is FilesListBox) {
				FilesListBox flb = objParent as FilesListBox;
				windowPreview.previewControl.FLBParent = flb;
			}
			// Setting Topmost on then off brings the window to the front without leaving it always
			// on top.
			windowPreview.Topmost = true;
			windowPreview.Topmost = false;
		}

		private void PreviewClose() {
			if (PreviewPrograms.QuickLook == Settings.Default.PreviewProgram) {
				QuickLookAdapter.SendMessage("QuickLook.App.PipeMessages.Close", "");
				return;
			}
			// If Seer is chosen but not visible, control falls through and closes the built-in
			// window instead.
			if(PreviewPrograms.Seer == Settings.Default.PreviewProgram && SeerAdapter.IsSeerVisible()) {
				SeerAdapter.ClosePreview();
				return;
			}
			windowPreview?.Close();
		}
		public void Terminate() {
			windowPreview?.Terminate();
		}
	}
}
