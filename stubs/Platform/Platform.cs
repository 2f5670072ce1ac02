// Stand-in for the platform SDK wrappers (Steamworks.NET's SteamManager, GOG Galaxy's GalaxyManager,
// Unity Cloud's UserReportingScript). Not their code. The SDKs never start here.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    /// <summary>
    /// Always false in this stub. Steamworks.NET reports whether Steam initialized.
    /// </summary>
    public static bool Initialized { get { return false; } }
}

public class GalaxyManager : MonoBehaviour { }

public class UserReportingScript : MonoBehaviour
{
    public void CreateUserReport() { }
    public bool IsCreatingReport() { return false; }
    public void SubmitUserReport() { }
}
