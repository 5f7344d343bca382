/*
 * Picks indices at random in proportion to stored weights. Weights are added with AddWeight, and
 * BuildCumulative then normalises them and builds the running offsets. PickIndex can be used only
 * after that.
 */
using System;
using System.Collections.Generic;
using Profiles;

namespace Protocols
{
    public class WeightedTriangleTable
    {
        public float TotalWeight { get; private set; }

        private List<float> cumulative;

        private List<float> weights;

        public WeightedTriangleTable()
        {
            weights = new List<float>();
        }

        public void AddWeight(float weight)
        {
            weights.Add(weight);
        }

        public int PickIndex(Loader random)
        {
            double num = random.NextDouble();

            // cumulative holds each entry's starting offset, so weights 1 and 3 give [0, 0.25]. A
            // miss returns the complement of the insertion point, and subtracting one gives the
            // last entry at or below r: r = 0.6 gives index 1, r = 0.1 gives 0, and r = 0 matches
            // entry 0 exactly.
            int num2 = cumulative.BinarySearch((float)num);
            if (num2 < 0)
            {
                num2 = ~num2 - 1;
            }
            return num2;
        }

        public void BuildCumulative()
        {
            // TotalWeight keeps the raw sum, while the weights themselves are divided by it in
            // place.
            TotalWeight = 0f;

            for (int inst = 0; inst < weights.Count; inst++)
            {
                TotalWeight += weights[inst];
            }
            for (int j = 0; j < weights.Count; j++)
            {
                weights[j] = weights[j] / TotalWeight;
            }
            cumulative = new List<float>();
            float num = 0f;
            for (int k = 0; k < weights.Count; k++)
            {
                cumulative.Add(num);
                num += weights[k];
            }
        }
    }
}
