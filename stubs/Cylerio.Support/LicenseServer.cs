// Stand-in for the maker's licence server, which can't be had here. It accepts no key, so no copy
// can be activated through it.
namespace Cylerio.Support
{
    public static class LicenseServer
    {
        // Whether the server accepts the activation key: always refused.
        public static bool Validate(string pKey)
        {
            return false;
        }
    }
}
