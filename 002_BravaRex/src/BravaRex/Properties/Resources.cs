namespace BravaRex.Properties
{
    /// <summary>
    /// Надписи кнопок диалогов
    /// </summary>
    internal static class Resources
    {
        internal static string buttonOK => "ОК";
        internal static string buttonCancel => "Отмена";
        internal static string buttonYes => "Да";
        internal static string buttonNo => "Нет";
    }
}
