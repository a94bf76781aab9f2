/*
 * A single sampled value: a ComObjectType with the time it was taken and its value as a double.
 */
using System;

namespace item.ControllerCore
{
    public class SubscriptionDataPoint
    {
        public ComObjectType ComObject;
        public DateTime Time;
        public double Value;

        public SubscriptionDataPoint()
        {
        }
    }
}
