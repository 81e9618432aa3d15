using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for UserControlAddToDo.xaml
    /// </summary>
    public partial class UserControlAddToDo : UserControl, IEditablePopupUserControl
    {
        /// <summary>
        /// Folder handed to Create2Do; it stays null until SetFolder is called.
        /// </summary>
        private string folder;
        private Popup popupParent;
        /// <summary>
        /// Empty for a new note; once set through the property it names the note being edited and
        /// is passed on to Create2Do.
        /// </summary>
        private string toDoFileName = string.Empty;

        internal delegate void PopupResponse(bool result, PopupAction popupAction);
        /// <summary>
        /// Raised just before the popup closes, so listeners act while the popup is still open.
        /// </summary>
        internal event PopupResponse response;


        public UserControlAddToDo(Popup _popupParent)
        {
            this.popupParent = _popupParent;
            InitializeComponent();
            this.ToDoText.Text = "";
        }


        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unregisters only while the name is still registered in this scope, since
            // UnregisterName throws for a name that is not registered.
            if (this.ToDoText != null && this.FindName(this.ToDoText.Name) != null)
            {
                //Clear unrealized event (prism related)
                this.UnregisterName(this.ToDoText.Name);

            }
        }

        public void SetFolder(string _folder)
        {
            this.folder = _folder;
        }

        public string ToDoFileName
        {
            get { return this.toDoFileName; }
            // Setting the name also loads that file's text into the box; if loading fails, the
            // error is logged and the box keeps its previous text.
            set
            {
                this.toDoFileName = value;

                //Make existing content available for edit
                try
                {
                    cToDo t = new cToDo();
                    string raw = t.LoadToDo(toDoFileName);
                    this.ToDoText.Text = raw;
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, "Error setting todo filename for rename");
                }
            }
        }

        private void btnAdd2DoOK_Click(object sender, RoutedEventArgs e)
        {
            this.Add2DoEnterPressed();

        }

        private void btnAdd2DoClear_Click(object sender, RoutedEventArgs e)
        {
            this.ToDoText.Text = "";
            this.ToDoText.Focus();
            // Clear also cancels, so the popup closes and response gets false.
            PopupEscPressed();
        }

        private void PopupEscPressed()
        {
            PopupAction pa = new PopupAction();
            pa.action = PopupActions.Nothing;

            if (response != null)
            {
                response(false, pa);
            }

            if (popupParent != null)
                popupParent.IsOpen = false;
        }




        private void btnAdd2DoText_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;

                // Handled is set first so the TextBox never processes Return itself; Ctrl+Enter
                // inserts a newline by hand, while plain Enter saves.
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    // Force a newline, because default Ctrl behavior doesn't work
                    ToDoText.Text = ToDoText.Text.Insert(ToDoText.CaretIndex, Environment.NewLine);
                    // The caret goes to the end of the whole text, not to just after the new line;
                    // with "ab|cd" it ends up after "d".
                    ToDoText.CaretIndex = ToDoText.Text.Length;
                }
                else
                {
                    this.Add2DoEnterPressed();
                }
            }
        }

        private void Add2DoEnterPressed()
        {
            cToDo t = new cToDo();


            // Empty text shows an error and keeps the popup open; whitespace-only text is not
            // caught here.
            if (this.ToDoText.Text == "")
            {
                MyEventAggregator.LogError2(Properties.Resources.MSG_E_NoteEmpty, "");
                return;
            }

            // Item1 is "OK" on success and otherwise the message that gets shown; Item2 is the
            // saved note's full path, used to select it afterwards.
            Tuple<string, string> result = t.Create2Do(this.folder, ToDoText.Text, this.ToDoFileName);

            bool allok = (result.Item1 == "OK");


            MyEventAggregator.TwoMessages(allok, Properties.Resources.MSG_I_NoteCreated, result.Item1);

            if (allok)
            {
                ToDoText.Text = ""; //why? because taskbar now shows here and I click popup then my existing text will remain there.

                PopupAction pa = new PopupAction();
                pa.action = PopupActions.SelectItem;
                pa.fullPath = result.Item2;

                SuccessClosePopup(pa);
            }


        }

        /// <summary>
        /// Handle closing popup after create success by sending out Event
        /// </summary>
        private void SuccessClosePopup(PopupAction popupAction)
        {
            if (response != null)
            {
                response(true, popupAction);
            }

            if (popupParent != null)
                popupParent.IsOpen = false;
        }


        public void FocusMainTextBox()
        {
            // Existing text is preselected so that typing replaces it.
            if (this.ToDoText.Text.Length > 0)
            {
                this.ToDoText.SelectAll();

            }

            ToDoText.Focus();

        }
    }
}
