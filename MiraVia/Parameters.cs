using System.Collections.Generic;

namespace MiraVia
{
    /// <summary>
    /// Named query parameters, keyed by parameter name.
    /// </summary>
    internal class Parameters : Dictionary<string, object>
    {
        public Parameters()
        {
        }

        public Parameters(string nome, object valor)
        {
            Add(nome, valor);
        }

        /// <summary>
        /// Produces "a=1, b=x, " with a trailing separator; a null value gives "a=".
        /// </summary>
        public override string ToString()
        {
            string retorno = "";
            foreach (var item in this)
            {
                retorno += item.Key + "=" + item.Value?.ToString() + ", ";
            }
            return retorno;
        }





    }
}
