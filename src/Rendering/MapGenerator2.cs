/*
 * Builds a small square ControlBase and places a random number of OptionSetting items on distinct
 * random cells, unlocking each cell it fills.
 */
using Contracts;
using Game.Terrain;
using Profiles;

namespace Rendering
{
    class MapGenerator2
    {
        public static ControlBase Generate(Loader q, Kind levelType)
        {
            int num = q.NextIntInRange(1, 6);
            int num2 = 1;
            // Counts 2 and 3 get a 2x2 grid, counts 4 and 5 a 3x3 grid, and any other count a 1x1
            // grid.
            switch (num)
            {
                case 2:
                    num2 = 2;
                    break;
                case 3:
                    num2 = 2;
                    break;
                case 4:
                case 5:
                    num2 = 3;
                    break;
            }
            ControlBase j = new ControlBase(num2, num2, true, levelType);
            // Keeps drawing until the count of distinct empty cells is filled, so the grid needs
            // at least that many cells: 1x1 holds 1, 2x2 holds up to 4 and 3x3 holds up to 9.
            while (num > 0)
            {
                int i = q.NextIntInRange(0, num2);
                int j2 = q.NextIntInRange(0, num2);
                if (!(j.ContentAt(i, j2) is OptionSetting))
                {
                    j.PlaceContentAt(i, j2, new OptionSetting());
                    j.TileAt(i, j2).Locked = false;
                    num--;
                }
            }
            return j;
        }
    }
}
