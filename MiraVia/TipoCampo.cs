/*
 * Defines the eleven TipoCampo values; Varchar is first, so it is the default value.
 */
namespace MiraVia
{
    public  enum TipoCampo
    {
        Varchar, Char, Decimal, Double, Float, Integer, Time, Date, Text, Image, Bool
    }
}
