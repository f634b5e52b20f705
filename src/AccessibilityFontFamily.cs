/*
 * Lists font family choices: the first member is 0, Sans is 1 and Serif is 2.
 */
namespace ObraNex.ENA4
{
    public enum AccessibilityFontFamily
    {
        Нет,
        Sans = 1,
        Serif = 2
    }
}
