/*
 * Edits an existing custom auto-reply or builds a new one, then stores it through the
 * DatabaseHelper passed in. The constructor picks the mode from whether a reply was given and
 * copies that reply's fields into the controls. It then shows or hides the image and voice inputs
 * from the selected reply type, and the selection handler keeps them in step after that. The
 * browse buttons fill the path boxes and only warn about size or format. Saving validates the
 * input, copies the controls back into the same CustomReply object, calls update or add by mode,
 * and closes with DialogResult true only when the database call reports success.
 */
using QuateFen.Helper;
using QuateFen.Model;
using System;
using System.Windows;
using System.Windows.Controls;

namespace QuateFen.Windows
{
    /// <summary>
    /// نافذة تحرير/إضافة رد آلي مخصص
    /// </summary>
    public partial class ReplyEditorWindow : Window
    {
        private DatabaseHelper dbHelper;
        /// <summary>
        /// The reply being edited, or a fresh object in add mode. BtnSave_Click writes the control
        /// values straight into this object before calling the database, so in edit mode the
        /// caller's instance changes even if the save then fails.
        /// </summary>
        private CustomReply currentReply;
        /// <summary>
        /// Set only in the constructor; it makes saving call UpdateCustomReply instead of
        /// AddCustomReply.
        /// </summary>
        private bool isEditMode;

        public ReplyEditorWindow(DatabaseHelper databaseHelper, CustomReply replyToEdit = null)
        {
            InitializeComponent();

            dbHelper = databaseHelper;

            if (replyToEdit != null)
            {
                // تحرير رد موجود
                currentReply = replyToEdit;
                isEditMode = true;
                // Selecting the combo item here raises SelectionChanged. The explicit
                // UpdateMediaFieldsVisibility call below still matters for add mode and for a
                // ReplyType that matches no item.
                LoadReplyForEdit();
                this.Title = Loc.T("Ui.ReplyEditorWindow.EditTitle");
            }
            else
            {
                // إضافة رد جديد
                currentReply = new CustomReply();
                this.Title = Loc.T("Ui.ReplyEditorWindow.AddTitle");
            }

            // إخفاء/إظهار الحقول حسب نوع الرد الحالي
            UpdateMediaFieldsVisibility();
        }

        private void LoadReplyForEdit()
        {
            TxtKeyword.Text = currentReply.Keyword;

            // تحديد نوع الرد
            foreach (ComboBoxItem item in ComboReplyType.Items)
            {
                // Compares the stored ReplyType with each item's Tag string. If nothing matches,
                // the combo keeps the selection it already had.
                if (item.Tag.ToString() == currentReply.ReplyType)
                {
                    ComboReplyType.SelectedItem = item;
                    break;
                }
            }

            TxtTextContent.Text = currentReply.TextContent;
            TxtImagePath.Text = currentReply.MediaPath;
            TxtVoicePath.Text = currentReply.VoicePath;
            // The integer priority widens to the slider's double here, and BtnSave_Click casts it
            // back when saving.
            PrioritySlider.Value = currentReply.Priority;
            ChkIsActive.IsChecked = currentReply.IsActive;
            TxtNotes.Text = currentReply.Notes;
        }

        private void ComboReplyType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateMediaFieldsVisibility();
        }

        private void UpdateMediaFieldsVisibility()
        {
            // SelectionChanged can fire while InitializeComponent is still building the window,
            // before the named controls are assigned. That is why the controls are checked for
            // null here and in SetMediaFieldsVisibility.
            try
            {
                // تحقق من أن الـ Controls مهيأة
                if (ComboReplyType == null)
                    return;

                // With no selection both media groups are hidden, the same as a text reply.
                if (ComboReplyType.SelectedItem == null)
                {
                    SetMediaFieldsVisibility(false, false);
                    return;
                }

                var selectedItem = ComboReplyType.SelectedItem as ComboBoxItem;
                if (selectedItem == null)
                {
                    SetMediaFieldsVisibility(false, false);
                    return;
                }

                // An item without a Tag counts as "text". The mapping is: "image" shows only the
                // image row, "voice" only the voice row, "mixed" both, and "text" or any other tag
                // neither.
                var replyType = selectedItem.Tag?.ToString() ?? "text";

                // تحديد ما إذا كان الرد يحتاج صورة
                bool showImageFields = (replyType == "image" || replyType == "mixed");

                // تحديد ما إذا كان الرد يحتاج صوت
                bool showVoiceFields = (replyType == "voice" || replyType == "mixed");

                SetMediaFieldsVisibility(showImageFields, showVoiceFields);
            }
            catch (Exception)
            {
                // في حالة حدوث أي خطأ، لا تغيّر الرؤية (اترك كما هو)
            }
        }

        /// <summary>
        /// Each media kind's label and panel are toggled together, and Collapsed removes them from
        /// layout. Hidden boxes keep their text, and ValidateInput and BtnSave_Click still read
        /// them.
        /// </summary>
        private void SetMediaFieldsVisibility(bool showImage, bool showVoice)
        {
            try
            {
                // الصورة
                if (LblImage != null)
                    LblImage.Visibility = showImage ? Visibility.Visible : Visibility.Collapsed;

                if (PanelImage != null)
                    PanelImage.Visibility = showImage ? Visibility.Visible : Visibility.Collapsed;

                // الصوت
                if (LblVoice != null)
                    LblVoice.Visibility = showVoice ? Visibility.Visible : Visibility.Collapsed;

                if (PanelVoice != null)
                    PanelVoice.Visibility = showVoice ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception)
            {
                // تجاهل الأخطاء في تغيير الرؤية
            }
        }

        /// <summary>
        /// The chosen path is written to TxtImagePath before the size check, so a file over the
        /// limit stays selected and the user only sees a warning.
        /// </summary>
        private void BtnBrowseImage_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "Image files (*.jpg;*.jpeg;*.png;*.gif;*.bmp)|*.jpg;*.jpeg;*.png;*.gif;*.bmp|All files (*.*)|*.*",
                Title = Loc.T("Ui.ReplyEditorWindow.PickImage")
            };

            if (openFileDialog.ShowDialog() == true)
            {
                TxtImagePath.Text = openFileDialog.FileName;

                // التحقق من عدم تجاوز حجم الصورة
                var fileInfo = new System.IO.FileInfo(openFileDialog.FileName);
                // 10 * 1024 * 1024 = 10,485,760 bytes. A file of exactly that size passes; one
                // byte more shows the warning.
                if (fileInfo.Length > 10 * 1024 * 1024) // 10 MB
                {
                    MessageBox.Show(Loc.T("Msg.WhatsApp.ImageTooLarge"),
                                  Loc.T("Msg.Common.Warning"),
                                  MessageBoxButton.OK,
                                  MessageBoxImage.Warning);
                }
            }
        }

        private void BtnBrowseVoice_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "Audio files (*.mp3;*.ogg;*.m4a;*.wav;*.aac)|*.mp3;*.ogg;*.m4a;*.wav;*.aac|All files (*.*)|*.*",
                Title = Loc.T("Ui.ReplyEditorWindow.PickVoice")
            };

            if (openFileDialog.ShowDialog() == true)
            {
                // As with images, the path is kept whatever the checks below find. The format and
                // size checks are independent, so one file can raise both warnings.
                TxtVoicePath.Text = openFileDialog.FileName;

                // التحقق من نوع الملف
                var extension = System.IO.Path.GetExtension(openFileDialog.FileName).ToLower();
                // The extension is lower-cased first, so "Clip.MP3" gives ".mp3" and matches. A
                // file with no extension gives an empty string and gets the format warning.
                var supportedFormats = new[] { ".ogg", ".mp3", ".m4a", ".wav", ".aac" };

                if (Array.IndexOf(supportedFormats, extension) == -1)
                {
                    MessageBox.Show(Loc.T("Msg.WhatsApp.AudioFormatUnsupported"),
                                  Loc.T("Msg.Common.Warning"),
                                  MessageBoxButton.OK,
                                  MessageBoxImage.Warning);
                }

                // التحقق من حجم الملف (16 MB حد أقصى)
                var fileInfo = new System.IO.FileInfo(openFileDialog.FileName);
                // 16 * 1024 * 1024 = 16,777,216 bytes; only a larger file warns.
                if (fileInfo.Length > 16 * 1024 * 1024)
                {
                    MessageBox.Show(Loc.T("Msg.WhatsApp.AudioTooLarge"),
                                  Loc.T("Msg.Common.Warning"),
                                  MessageBoxButton.OK,
                                  MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// The checks run in order and stop at the first failure, which shows a warning and returns
        /// false. For the first two checks, focus also moves to the keyword box or the type combo.
        /// </summary>
        private bool ValidateInput()
        {
            // التحقق من الكلمة المفتاحية
            if (string.IsNullOrWhiteSpace(TxtKeyword.Text))
            {
                MessageBox.Show(Loc.T("Msg.WhatsApp.KeywordRequired"),
                            Loc.T("Common.Warning"),
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                TxtKeyword.Focus();
                return false;
            }

            // التحقق من نوع الرد
            if (ComboReplyType.SelectedItem == null)
            {
                MessageBox.Show(Loc.T("Msg.WhatsApp.SelectReplyType"),
                            Loc.T("Common.Warning"),
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                ComboReplyType.Focus();
                return false;
            }

            // التحقق من وجود المحتوى المناسب حسب نوع الرد
            var replyType = ((ComboBoxItem)ComboReplyType.SelectedItem).Tag.ToString();

            // Any non-text type needs just one path of either kind. A "voice" reply with only an
            // image path passes, and so does an "image" reply with only a voice path. Paths left
            // in hidden boxes count as well.
            if (replyType != "text" && string.IsNullOrWhiteSpace(TxtImagePath.Text) && string.IsNullOrWhiteSpace(TxtVoicePath.Text))
            {
                MessageBox.Show(Loc.T("Msg.WhatsApp.SelectFileForReplyType"),
                            Loc.T("Common.Warning"),
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                return false;
            }

            return true;
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A failed validation returns here before anything on currentReply is changed.
                if (!ValidateInput())
                    return;

                // تحديث بيانات الرد
                currentReply.Keyword = TxtKeyword.Text.Trim();
                var selectedItem = ComboReplyType.SelectedItem as ComboBoxItem;
                if (selectedItem != null)
                    currentReply.ReplyType = selectedItem.Tag.ToString();
                currentReply.TextContent = TxtTextContent.Text.Trim();

                // تحديث المسار حسب نوع الملف
                if (!string.IsNullOrWhiteSpace(TxtImagePath.Text))
                {
                    // The image path wins for MediaPath and MediaType. When both path boxes are
                    // empty, MediaPath, MediaType and VoicePath are not touched, so an edited
                    // reply keeps its earlier values for them.
                    currentReply.MediaPath = TxtImagePath.Text.Trim();
                    currentReply.MediaType = "image";
                    // A voice file chosen beside the image is kept (a "mixed" reply sends both).
                    currentReply.VoicePath = TxtVoicePath.Text.Trim();
                }
                else if (!string.IsNullOrWhiteSpace(TxtVoicePath.Text))
                {
                    // A voice-only reply stores the same trimmed path in both MediaPath and
                    // VoicePath.
                    currentReply.MediaPath = TxtVoicePath.Text.Trim();
                    currentReply.MediaType = "voice";
                    currentReply.VoicePath = TxtVoicePath.Text.Trim();
                }

                // The cast truncates, so a slider value of 3.7 saves as 3.
                currentReply.Priority = (int)PrioritySlider.Value;
                // An indeterminate checkbox (null) saves as active.
                currentReply.IsActive = ChkIsActive.IsChecked ?? true;
                currentReply.Notes = TxtNotes.Text.Trim();

                // حفظ في قاعدة البيانات
                bool success;
                if (isEditMode)
                {
                    success = dbHelper.UpdateCustomReply(currentReply);
                }
                else
                {
                    // AddCustomReply returns a number, and any value above zero counts as success.
                    // Zero or less shows the failure message and leaves the window open.
                    success = dbHelper.AddCustomReply(currentReply) > 0;
                }

                if (success)
                {
                    // This is the only path that gives the opener true; validation failures, save
                    // failures and exceptions all leave the dialog open.
                    DialogResult = true;
                    this.Close();
                }
                else
                {
                    MessageBox.Show(Loc.T("Msg.WhatsApp.ReplySaveFailed"),
                                  Loc.T("Common.Error"),
                                  MessageBoxButton.OK,
                                  MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from validation, trimming or the database call end up here; the
                // window stays open and shows the exception text.
                MessageBox.Show(Loc.F("Msg.ReplyEditorWindow.SaveFailed", ex.Message),
                              Loc.T("Common.Error"),
                              MessageBoxButton.OK,
                              MessageBoxImage.Error);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // False tells the opener nothing was stored, but an earlier failed save attempt may
            // already have written the control values into the passed reply.
            DialogResult = false;
            this.Close();
        }
    }
}
