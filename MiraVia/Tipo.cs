/*
 * Declares the Tipo attribute, which records how a member maps to a database column: field type,
 * size, key kind, auto-increment choice and, for references, the referenced table and field. Its
 * constructors are overloads that fill the same fields. Each one forces the size to 1 when the
 * type is Char, whatever size is passed. Fields a constructor leaves unset keep their defaults:
 * Auto is nao, and unset string fields stay null.
 */
using System;

namespace MiraVia
{
    public class Tipo : Attribute
    {
        public TipoCampo Campo;
        public Chave Chave;

        /// <summary>
        /// This initializer keeps Auto at nao in the constructors that never assign it.
        /// </summary>
        public AutoIncremente Auto = AutoIncremente.nao;
        /// <summary>
        /// Declared as double so the same field holds whole lengths from the int overloads and the
        /// fractional default 6.2 from the double ones. Every constructor sets it to 1 for Char.
        /// </summary>
        public double Tamanho;
        public string TableReference;
        public string CampoReferencia;

        /// <summary>
        /// Only the Char case sets a size here; any other type leaves Tamanho at 0.
        /// </summary>
        public Tipo(TipoCampo tipocampo)
        {
            if (tipocampo == TipoCampo.Char)
            {
                Tamanho = 1;
            }
            Campo = tipocampo;
            Auto = AutoIncremente.nao;
            Chave = Chave.None;
        }

        public Tipo(TipoCampo tipocampo, int tamanho = 255, AutoIncremente autoincremente = AutoIncremente.nao)
        {
            // Example: a size of 40 passed with TipoCampo.Char is replaced by 1 before it is
            // stored.
            if (tipocampo == TipoCampo.Char)
            {
                tamanho = 1;
            }
            Campo = tipocampo;
            Tamanho = tamanho;
            Auto = autoincremente;
            Chave = Chave.None;
        }

        /// <summary>
        /// This overload and the one with a reference set Auto together with an explicit key.
        /// </summary>
        public Tipo(TipoCampo tipocampo, int tamanho = 255, AutoIncremente autoincremente = AutoIncremente.nao, Chave chave = Chave.None)
        {
            if (tipocampo == TipoCampo.Char)
            {
                tamanho = 1;
            }
            Campo = tipocampo;
            Tamanho = tamanho;
            Auto = autoincremente;
            Chave = chave;

        }

        /// <summary>
        /// Does not assign Auto, so a key declared with a reference gets nao from the field
        /// initializer.
        /// </summary>
        public Tipo(TipoCampo tipocampo, int tamanho = 255, Chave chave = Chave.None, string tabelareferencia = "", string camporeferencia = "")
        {
            if (tipocampo == TipoCampo.Char)
            {
                tamanho = 1;
            }
            Campo = tipocampo;
            Tamanho = tamanho;
            Chave = chave;
            TableReference = tabelareferencia;
            CampoReferencia = camporeferencia;

        }

        public Tipo(TipoCampo tipocampo, int tamanho = 255, AutoIncremente autoincremente = AutoIncremente.nao, Chave chave = Chave.None, string tabelareferencia = "",string camporeferencia="")
        {
            if (tipocampo == TipoCampo.Char)
            {
                tamanho = 1;
            }
            Campo = tipocampo;
            Tamanho = tamanho;
            Auto = autoincremente;
            Chave = chave;
            TableReference = tabelareferencia;
            CampoReferencia = camporeferencia;

        }

        public Tipo(TipoCampo tipocampo, double tamanho = 6.2, AutoIncremente autoincremente = AutoIncremente.nao)
        {
            if (tipocampo == TipoCampo.Char)
            {
                tamanho = 1;
            }
            Campo = tipocampo;
            Tamanho = tamanho;
            Auto = autoincremente;
            Chave = Chave.None;
            CampoReferencia = "";
        }

        public Tipo(TipoCampo tipocampo, double tamanho = 6.2)
        {
            if (tipocampo == TipoCampo.Char)
            {
                tamanho = 1;
            }
            Campo = tipocampo;
            Tamanho = tamanho;
            Chave = Chave.None;
            CampoReferencia = "";
        }

        public Tipo(TipoCampo tipocampo, int tamanho = 6)
        {
            if (tipocampo == TipoCampo.Char)
            {
                tamanho = 1;
            }
            Campo = tipocampo;
            Tamanho = tamanho;
            Chave = Chave.None;
            CampoReferencia = "";
        }

    }
}
