/*
 * Factory that maps an ObjectType to a new serializer for that kind of bundle. Callers then use
 * the IBundle overloads, which cast to the concrete model type.
 */
using System;
using Pelmerel.Mobile.DeltaMaster.Core.Model;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.Serialization
{
    public static class Serialization
    {
        public static ISerializer GetSerializer(ObjectType objectType)
        {
            switch (objectType)
            {
                case ObjectType.ApplicationTree:
                    return new ApplicationTreeSerializer();
                case ObjectType.ApplicationIndicator:
                    return new ApplicationIndicatorSerializer();
                case ObjectType.ApplicationDetails:
                    return new ApplicationDetailsSerializer();
                case ObjectType.ReportDetails:
                    return new ReportDetailsSerializer();
                // Each call builds a fresh instance, and any ObjectType other than these four
                // throws InvalidOperationException.
                default:
                    throw new InvalidOperationException("Invalid object type");
            }
        }
    }
}
