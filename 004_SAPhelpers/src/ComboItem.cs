/*
 * Pairs an id of any type with display text, and ToString returns that text so list controls show
 * it.
 */
namespace SAPhelpers
{
    public class ComboItem
    {
        public object Id;
        public string Value;

        public ComboItem()
        {

        }

        public ComboItem(object id, string value)
        {
            Id = id;
            Value = value;
        }

        public override string ToString()
        {
            return Value;
        }

    }
}
