/*
 * Three members whose integer values match the numbers in their names: 30, 45 and 60.
 */
namespace CommonLib.Inst
{
    public enum InstAngel
    {
        Angel30 = 30,
        Angel45 = 45,
        Angel60 = 60
    }
}
