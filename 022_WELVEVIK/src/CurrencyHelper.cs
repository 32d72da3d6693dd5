/*
 * Holds a fixed table of currency names and symbols, which the static constructor fills with
 * twelve entries. It answers lookups by name: the list index, the symbol, or the full name list.
 * GetAllCurrencies returns names in the same order, so its positions match the indexes from
 * GetIndexByValue. Every lookup uses search, which matches the exact name.
 */
#region using region
using System.Collections.Generic;
using System;
#endregion
namespace WELVEVIK
{
	internal static class CurrencyHelper
	{

		static List<StructCurrency> CurrencyList = new List<StructCurrency>();
        /// <summary>
        /// A single shared instance, filled in by AddCurrency before each Add.
        /// </summary>
        static StructCurrency CurrencyStruct = new StructCurrency();
        static CurrencyHelper()
        {
            AddCurrency(ResourceStrings.GetString(537424787), ResourceStrings.GetString(537415334));
            AddCurrency(ResourceStrings.GetString(537424781), ResourceStrings.GetString(537423984));
            AddCurrency(ResourceStrings.GetString(537423993), ResourceStrings.GetString(537423957));
            AddCurrency(ResourceStrings.GetString(537423966), ResourceStrings.GetString(537423945));
            AddCurrency(ResourceStrings.GetString(537423921), ResourceStrings.GetString(537423916));
            AddCurrency(ResourceStrings.GetString(537423893), ResourceStrings.GetString(537415334));
            AddCurrency(ResourceStrings.GetString(537423885), ResourceStrings.GetString(537424120));
            AddCurrency(ResourceStrings.GetString(537424097), ResourceStrings.GetString(537424094));
            AddCurrency(ResourceStrings.GetString(537424071), ResourceStrings.GetString(537415334));
            AddCurrency(ResourceStrings.GetString(537424061), ResourceStrings.GetString(537424041));
            AddCurrency(ResourceStrings.GetString(537424024), ResourceStrings.GetString(537415334));
            AddCurrency(ResourceStrings.GetString(537424241), ResourceStrings.GetString(537424234));
        }
		public static void AddCurrency(string CurrencyName, string CurrencySymbol)
		{
            CurrencyStruct.currencyName = CurrencyName;
            CurrencyStruct.currencySymbol = CurrencySymbol;
                CurrencyList.Add(CurrencyStruct);
		}
		public static int GetIndexByValue(string CurrencyName)
		{
            try
            {
                // Unknown names return 0, the index of the first entry; e.g. the third name added
                // returns 2.
                if (CurrencyList.FindIndex(search(CurrencyName)) != -1)
                    return CurrencyList.FindIndex(search(CurrencyName));
                else
                    return 0;
            }
            catch (ArgumentNullException)
            {
                // Also falls back to the first entry.
                return 0;
            }
		}

		public static string GetSymbolByCurrencyName(string str)
		{
            var temp = CurrencyList.Find(search(str)).currencySymbol;
            // A null symbol becomes an empty string.
            string CurrencySymbol = temp != null ? temp : String.Empty; 
			return CurrencySymbol;
		}
        public static Predicate<StructCurrency> search(string name)
        {
            return delegate(StructCurrency SC) 
            {
                // String == compares ordinally and is case-sensitive; a null name matches only a
                // null currencyName.
                return SC.currencyName == name;
            };
        }
		public static string[] GetAllCurrencies()
		{
			string[] CurrList = new string[CurrencyList.Count];
            // A byte index covers up to 256 entries, well above the twelve added here.
            byte i = 0;
            foreach (StructCurrency str in CurrencyList.ToArray())
			{
				CurrList[i++] = str.currencyName;
			}
			return CurrList;
		}
	}
}
