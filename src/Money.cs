/*
 * Keeps a number as its ToString text and parses that text back on each conversion, so a float,
 * double, decimal or int goes in and decimal, double, float, int or long comes out.
 */
namespace ObviRex.Data
{
    public struct Money
    {
        /// <summary>
        /// Formatting and parsing both use the current culture; in a default Money this stays null
        /// and every conversion throws ArgumentNullException.
        /// </summary>
        string Value;
        public Money(float value)
        {
            this.Value = value.ToString();
        }
        public Money(double value)
        {
            this.Value = value.ToString();
        }
        public Money(decimal value)
        {
            this.Value = value.ToString();
        }
        public Money(int value)
        {
            this.Value = value.ToString();
        }

        public decimal ToDecimal()
        {
            return decimal.Parse(this.Value);
        }

        public static implicit operator decimal(Money money)
        {
            return decimal.Parse(money.Value);
        }
        public static implicit operator double(Money money)
        {
            return double.Parse(money.Value);
        }
        public static implicit operator float(Money money)
        {
            return float.Parse(money.Value);
        }
        /// <summary>
        /// A fraction is cut off: Money(2.5) to int gives 2.
        /// </summary>
        public static implicit operator int(Money money)
        {
            return (int)decimal.Parse(money.Value);
        }
        public static implicit operator long(Money money)
        {
            // Goes through decimal, so a fraction is dropped as for int: Money(-2.5) gives -2.
            return (long)decimal.Parse(money.Value);
        }
    }
}
