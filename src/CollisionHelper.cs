/*
 * Keeps every recorded hit test in one static list, in call order. RecordHit appends to it and
 * GetHitDataCache hands out that same list, which grows until a caller clears it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PMod.Simulation
{
    public static class CollisionHelper
    {
        public struct HitData
        {
            public bool includeObjects;
            public int callType;
            public Vector3 point0;
            public Vector3 point1;
        }

        private static List<HitData> hitDataCache = new List<HitData>();

        /// <summary>
        /// Called by the game's hit test for each hit it makes.
        /// </summary>
        public static void RecordHit(bool includeObjects, int callType, Vector3 point0, Vector3 point1)
        {
            hitDataCache.Add(new HitData()
            {
                includeObjects = includeObjects,
                callType = callType,
                point0 = point0,
                point1 = point1
            });
        }

        public static List<HitData> GetHitDataCache()
        {
            // This is the live list, not a copy, so a caller's Clear or Add changes what later
            // readers see.
            return hitDataCache;
        }
    }
}
