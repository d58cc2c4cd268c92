// Stand-in for Steamworks: an application id.
namespace Steamworks
{
    /// <summary>
    /// Lacks the uint constructor, Invalid and equality operators of Steamworks.NET.
    /// </summary>
    public struct AppId_t
    {
        public uint m_AppId;

        public static explicit operator AppId_t(uint value) => new AppId_t { m_AppId = value };
        public static explicit operator uint(AppId_t id) => id.m_AppId;
        public override string ToString() => m_AppId.ToString();
    }
}
