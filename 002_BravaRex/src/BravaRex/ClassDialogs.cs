using System;

namespace BravaRex
{
    /// <summary>
    /// Класс вызова MessageBox
    /// </summary>
    public class ClassMessageBox
    {
        /// <summary>
        /// Класс результата диалога MessageBox
        /// </summary>
        public class Result
        {
            /// <summary>
            /// true, если возникла ошибка при вызове диалога
            /// </summary>
            public bool IsError { get; set; } = false;

            /// <summary>
            /// Описание ошибки, если она возникла
            /// </summary>
            public string ErrorMessage { get; set; } = "";

            /// <summary>
            /// Значение результата (нажатая кнопка)
            /// </summary>
            public string Value { get; set; } = "";
        }

        /// <summary>
        /// Показать и вернуть результат
        /// </summary>
        /// <param name="Title"></param>
        /// <param name="Message"></param>
        /// <param name="Buttons"></param>
        /// <param name="MessageImage"></param>
        /// <returns></returns>
        public Result Show(string Title, string Message, string Buttons, string MessageImage)
        {
            // All dialog wrappers report failures through Result.IsError and ErrorMessage and
            // never throw to the caller.
            try
            {
                // Must come before any window is created; it starts Avalonia only when no
                // application is running yet.
                Program.AvaloniaInitialize();
                //
                Title = Title.CorrectNewLineRN();
                Message = Message.CorrectNewLineRN();
                //
                WindowMessageBox msg = new()
                {
                    WaitTime = this.WaitTime,
                };

                // ShowDialog is expected to block until the window closes, since its Result is
                // read right after.
                msg.ShowDialog(Title, Message, Buttons, MessageImage, this.WordWrap);
                return msg.Result;
            }
            catch (Exception ex)
            {
                Result result = new()
                {
                    IsError = true,
                    ErrorMessage = ex.Message,
                };
                return result;
            }
        }

        /// <summary>
        /// Если > 0 - то через указанное кол-во секунд закрывется диалог
        /// </summary>
        public Int32 WaitTime { get; set; }

        /// <summary>
        /// true-разрешить перенос по словам в поле вывода
        /// </summary>
        public Boolean WordWrap { get; set; }
    }

    /// <summary>
    /// Класс вызова InputBox
    /// </summary>
    public class ClassInputBox
    {
        /// <summary>
        /// Класс результата диалога InputBox
        /// </summary>
        public class Result
        {
            /// <summary>
            /// true, если возникла ошибка при вызове диалога
            /// </summary>
            public bool IsError
            {
                get;
                set;
            } = false;

            /// <summary>
            /// Описание ошибки, если она возникла
            /// </summary>
            public string ErrorMessage
            {
                get;
                set;
            } = "";

            /// <summary>
            /// Значение результата (нажатая кнопка)
            /// </summary>
            public string Value
            {
                get;
                set;
            } = "";

            /// <summary>
            /// true-была нажата кнопка Cancel
            /// </summary>
            public bool IsCancel
            {
                get;
                set;
            } = false;
        }

        /// <summary>
        /// Показать и вернуть результат
        /// </summary>
        /// <param name="Title"></param>
        /// <param name="Message"></param>
        /// <param name="DefaultValue"></param>
        /// <returns></returns>
        public Result Show(string Title, string Message, string DefaultValue)
        {
            try
            {
                // Same order as the message box: start Avalonia, normalise line breaks, then show
                // the window and read its result.
                Program.AvaloniaInitialize();
                //
                Title = Title.CorrectNewLineRN();
                Message = Message.CorrectNewLineRN();
                //
                WindowInputBox msg = new()
                {
                    WaitTime = this.WaitTime,
                };
                msg.ShowDialog(Title, Message, DefaultValue, this.WordWrap);

                return msg.Result;
            }
            catch (Exception ex)
            {
                Result result = new()
                {
                    IsError = true,
                    ErrorMessage = ex.Message,
                };
                return result;
            }
        }

        /// <summary>
        /// Если > 0 - то через указанное кол-во секунд закрывется диалог
        /// </summary>
        public Int32 WaitTime { get; set; }

        /// <summary>
        /// true-разрешить перенос по словам в поле вывода
        /// </summary>
        public Boolean WordWrap { get; set; }
    }


    /// <summary>
    /// Класс вызова OpenFileDialog
    /// </summary>
    public class ClassOpenFileDialog
    {
        /// <summary>
        /// Класс результата диалога OpenFileDialog
        /// </summary>
        public class Result
        {
            /// <summary>
            /// true, если возникла ошибка при вызове диалога
            /// </summary>
            public bool IsError
            {
                get;
                set;
            } = false;

            /// <summary>
            /// Описание ошибки, если она возникла
            /// </summary>
            public string ErrorMessage
            {
                get;
                set;
            } = "";

            /// <summary>
            /// Значение результата (нажатая кнопка)
            /// </summary>
            public string Value
            {
                get;
                set;
            } = "";

            /// <summary>
            /// true-была нажата кнопка Cancel
            /// </summary>
            public bool IsCancel
            {
                get;
                set;
            } = false;
        }


        /// <summary>
        /// Показать и вернуть результат
        /// </summary>
        /// <param name="Title"></param>
        /// <param name="Filter"></param>
        /// <param name="InitialDirectory"></param>
        /// <returns></returns>
        public Result Show(string Title, string Filter, string InitialDirectory)
        {
            // Only the title has its line breaks normalised; the filter and directory are passed
            // as given.
            try
            {
                Program.AvaloniaInitialize();
                //
                Title = Title.CorrectNewLineRN();
                //
                WindowOpenFile msg = new();
                msg.ShowDialog(Title, Filter, InitialDirectory, this.DefaultExt);
                return msg.Result;
            }
            catch (Exception ex)
            {
                Result result = new()
                {
                    IsError = true,
                    ErrorMessage = ex.Message,
                };
                return result;
            }
        }

        /// <summary>
        /// Расширение по умолчанию
        /// </summary>
        public string DefaultExt { get; set; } = "";
    }


    /// <summary>
    /// Класс вызова SaveFileDialog
    /// </summary>
    public class ClassSaveFileDialog
    {
        /// <summary>
        /// Класс результата диалога SaveFileDialog
        /// </summary>
        public class Result
        {
            /// <summary>
            /// true, если возникла ошибка при вызове диалога
            /// </summary>
            public bool IsError
            {
                get;
                set;
            } = false;

            /// <summary>
            /// Описание ошибки, если она возникла
            /// </summary>
            public string ErrorMessage
            {
                get;
                set;
            } = "";

            /// <summary>
            /// Значение результата (нажатая кнопка)
            /// </summary>
            public string Value
            {
                get;
                set;
            } = "";

            /// <summary>
            /// true-была нажата кнопка Cancel
            /// </summary>
            public bool IsCancel
            {
                get;
                set;
            } = false;
        }

        /// <summary>
        /// Показать и вернуть результат
        /// </summary>
        /// <param name="Title"></param>
        /// <param name="Filter"></param>
        /// <param name="InitialDirectory"></param>
        /// <param name="DefaultValue"></param>
        /// <returns></returns>
        public Result Show(string Title, string Filter, string InitialDirectory, string DefaultValue)
        {
            // DefaultValue and DefaultExt go to the window unchanged; any empty-value handling is
            // left to WindowSaveFile.
            try
            {
                Program.AvaloniaInitialize();
                //
                Title = Title.CorrectNewLineRN();
                //
                WindowSaveFile msg = new();
                msg.ShowDialog(Title, Filter, InitialDirectory, DefaultValue, this.DefaultExt);

                return msg.Result;
            }
            catch (Exception ex)
            {
                Result result = new()
                {
                    IsError = true,
                    ErrorMessage = ex.Message,
                };
                return result;
            }
        }

        /// <summary>
        /// Расширение по умолчанию
        /// </summary>
        public string DefaultExt { get; set; } = "";
    }


    /// <summary>
    /// Класс вызова FolderBrowserDialog
    /// </summary>
    public class ClassFolderBrowserDialog
    {
        /// <summary>
        /// Класс результата диалога FolderBrowserDialog
        /// </summary>
        public class Result
        {
            /// <summary>
            /// true, если возникла ошибка при вызове диалога
            /// </summary>
            public bool IsError
            {
                get;
                set;
            } = false;

            /// <summary>
            /// Описание ошибки, если она возникла
            /// </summary>
            public string ErrorMessage
            {
                get;
                set;
            } = "";

            /// <summary>
            /// Значение результата (нажатая кнопка)
            /// </summary>
            public string Value
            {
                get;
                set;
            } = "";

            /// <summary>
            /// true-была нажата кнопка Cancel
            /// </summary>
            public bool IsCancel
            {
                get;
                set;
            } = false;
        }

        /// <summary>
        /// Показать и вернуть результат
        /// </summary>
        /// <param name="Title"></param>
        /// <param name="InitialDirectory"></param>
        /// <returns></returns>
        public Result Show(string Title, string InitialDirectory)
        {
            // Wraps the folder picker the same way, and its Result reports cancellation separately
            // from errors.
            try
            {
                Program.AvaloniaInitialize();
                //
                Title = Title.CorrectNewLineRN();
//
                WindowFolderBrowser msg = new();
                msg.ShowDialog(Title, InitialDirectory);

                return msg.Result;
            }
            catch (Exception ex)
            {
                Result result = new()
                {
                    IsError = true,
                    ErrorMessage = ex.Message,
                };
                return result;
            }
        }
    }
}
