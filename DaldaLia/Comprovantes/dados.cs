/*
 * Pairs an integer id with a string of line text.
 */
using Ninject;
using DaldaLia.EMail;
using DaldaLia.Model;

namespace DaldaLia.Comprovantes
{
    class dados
    {
        public int id { get;set; }
        public string Linhas { get; set; }
    }
}
