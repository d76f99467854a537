// Stand-in for deltaDNA's DeltaDNA.Product: the currencies and items of a transaction, as event parameters.
using System.Collections.Generic;

namespace DeltaDNA
{
    public class Product : Params
    {
        private readonly List<object> _virtualCurrencies = new List<object>();
        private readonly List<object> _items = new List<object>();

        public Product SetRealCurrency(string type, int amount)
        {
            AddParam("realCurrency", new Dictionary<string, object>
            {
                { "realCurrencyType", type },
                { "realCurrencyAmount", amount }
            });
            return this;
        }

        public Product AddVirtualCurrency(string name, string type, int amount)
        {
            _virtualCurrencies.Add(new Dictionary<string, object>
            {
                { "virtualCurrency", new Dictionary<string, object>
                    {
                        { "virtualCurrencyName", name },
                        { "virtualCurrencyType", type },
                        { "virtualCurrencyAmount", amount }
                    }
                }
            });
            AddParam("virtualCurrencies", _virtualCurrencies);
            return this;
        }

        public Product AddItem(string name, string type, int amount)
        {
            _items.Add(new Dictionary<string, object>
            {
                { "item", new Dictionary<string, object>
                    {
                        { "itemName", name },
                        { "itemType", type },
                        { "itemAmount", amount }
                    }
                }
            });
            AddParam("items", _items);
            return this;
        }
    }
}
