// Plain stand-in for the licence server: it keeps the mode and names features, and every claim is
// refused. No setting, variable or hook grants a licence.
using System;
using Agilent.B1500.License.ServiceInterface;

namespace Agilent.B1500.License
{
    public class Feature : IDisposable
    {
        private Feature() { }

        public static Feature Claim(IFeatureDescriptor descriptor)
        {
            throw new FunctionNotLicensedException(descriptor.FeatureId, "Claim");
        }

        public void Dispose() { }
    }

    public static class LicenseServiceProvider
    {
        public static LicenseServiceMode Mode { get; private set; }

        public static void Initialize(LicenseServiceMode mode)
        {
            Mode = mode;
        }

        public static IFeatureDescriptor CreateFeatureDescriptor(string featureId)
        {
            return new FeatureDescriptor(featureId);
        }

        private class FeatureDescriptor : IFeatureDescriptor
        {
            public FeatureDescriptor(string featureId)
            {
                FeatureId = featureId;
            }

            public string FeatureId { get; private set; }
        }
    }
}

namespace Agilent.B1500.License.ServiceInterface
{
    public enum LicenseServiceMode { Dedicate, Majority }

    public interface IFeatureDescriptor
    {
        string FeatureId { get; }
    }

    public class FunctionNotLicensedException : Exception
    {
        public FunctionNotLicensedException(string feature, string function)
            : base(function + " is not licensed: " + feature)
        {
            Feature = feature;
        }

        public string Feature { get; private set; }
    }
}
