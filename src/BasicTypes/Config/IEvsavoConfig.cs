/*
 * Exposes the license key in full form and in cropped form.
 */
namespace DotNetAgent.BasicTypes.Config
{
    public interface IEvsavoConfig
    {
        string LicenseKey { get; }

        string CroppedLicenseKey { get; }
    }
}
