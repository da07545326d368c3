/*
 * Pairs a display label with a MailKit SecureSocketOptions value; ToString returns the label,
 * which is what a combo box shows.
 */
using MailKit.Security;

namespace DaldaLia.EMail
{
    public class ComboboxItem
    {
        public string Text { get; set; }
        public SecureSocketOptions Value { get; set; }
        public override string ToString()
        {
            return Text;
        }
        public ComboboxItem(string _Text, SecureSocketOptions _Value)
        {
            Text = _Text;
            Value = _Value;
        }
    }
}
