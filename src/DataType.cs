/*
 * Names four data kinds, numbered 0 to 3 in the order listed.
 */
namespace ObraNex.ENA4
{
    public enum DataType
    {
        Generic,
        Dialogue,
        DialogueLocal,

        InputGuide
    }
}
