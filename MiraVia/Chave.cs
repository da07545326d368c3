/*
 * Defines the four-value Chave enumeration; None is first, so it is the default value.
 */
namespace MiraVia
{
    public enum Chave
    {
        None , PK , Fk, Unique
    }
}
