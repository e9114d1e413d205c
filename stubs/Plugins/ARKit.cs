// Stand-in for the ARKit plug-in's scene components: plain MonoBehaviours that do nothing
// (GlobalSettings forces AR mode off).
namespace UnityEngine.XR.iOS
{
	public class UnityARGeneratePlane : MonoBehaviour {
	}

	public class UnityARHitTestExample : MonoBehaviour {
		public Transform camera;
	}

	public class UnityARVideo : MonoBehaviour {
	}
}

public class UnityARCameraManager : UnityEngine.MonoBehaviour {
}

public class UnityARCameraNearFar : UnityEngine.MonoBehaviour {
}

public class PointCloudParticleExample : UnityEngine.MonoBehaviour {
}
