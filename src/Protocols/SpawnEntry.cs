/*
 * Holds an item source with a level and a quantity. These can be set only through the
 * constructors, so any value a constructor does not take stays 0. The source is stored but not
 * exposed by this class.
 */
namespace Protocols {

    public class SpawnEntry {
        private IItemSource source;
        private int level;
        private int quantity;

        public int Level {
            get {
                return level;
            }
            private set {
                level = value;
            }
        }

        public int Quantity {
            get {
                return quantity;
            }
            private set {
                quantity = value;
            }
        }

        public SpawnEntry(IItemSource itemSource) {
            source = itemSource;
        }

        public SpawnEntry(IItemSource itemSource, int entryLevel) {
            source = itemSource;
            Level = entryLevel;
        }

        public SpawnEntry(IItemSource itemSource, int entryLevel, int entryQuantity) {
            source = itemSource;
            Level = entryLevel;
            Quantity = entryQuantity;
        }
    }
}
