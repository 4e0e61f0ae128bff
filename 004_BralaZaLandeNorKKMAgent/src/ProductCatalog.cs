/*
 * Thin catalog over ProductRepository that loads, searches and saves product items.
 */
using System.Collections.Generic;
using BralaZa.LandeNor.KKMAgent.Data;

namespace BralaZa.LandeNor.KKMAgent {
    public class ProductCatalog {
        private readonly ProductRepository _repository = new ProductRepository();

        public List<ProductItem> GetAll() {
            return _repository.GetAll();
        }

        public ProductItem FindByGtin(string gtin) {
            // Reloads the whole list on every call, returns the first item whose Gtin matches
            // exactly, and returns null when none does.
            return _repository.GetAll().Find(x => x.Gtin == gtin);
        }

        public void SaveAll(List<ProductItem> products) {
            _repository.SaveAll(products);
        }
    }
}
