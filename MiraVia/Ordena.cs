/*
 * Defines Ordena, the ordering argument that IData.ReturnList takes alongside a limit and a field
 * name.
 */
namespace MiraVia
{
    public enum Ordena
    {
        None, Asc, Desc
    }
}
