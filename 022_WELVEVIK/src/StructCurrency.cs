/*
 * Holds a currency's name and its symbol as two public strings.
 */
using PrivaLio;
using System.Windows.Forms;
using WELVEVIK.Visual;

namespace WELVEVIK
{
    internal struct StructCurrency
    {
        public string currencyName, currencySymbol;
    }
}
