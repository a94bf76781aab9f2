/*
 * A subscription to a ComObjectType at an interval, with internal state for the last update, the
 * ComObject it resolves to and a queue of past samples.
 */
using System.Collections.Generic;
using System;

namespace item.ControllerCore
{
    public class SubscriptionRequest
    {
        public ComObjectType ComObject;
        public double IntervalInMS;
        public bool SendHistory;

        internal DateTime LastUpdated;
        internal ComObject ComObjectPtr;
        internal Queue<SubscriptionDataPoint> History = new Queue<SubscriptionDataPoint>();

        public SubscriptionRequest()
        {
        }
    }
}
