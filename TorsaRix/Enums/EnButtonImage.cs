/*
 * Lists the button icon names, with the two alignment icons kept after the rest.
 */
namespace TorsaRix.Enums
{
    public enum EnButtonImage
    {
        Sparkle,
        Floppy_disk,
        Trash,
        Caret_left,
        Caret_right,
        Reload,
        File_xls,
        Calculator,
        Telegram_logo,
        Warning_Reload,

        Align_bottom,
        Align_top
    }
}
