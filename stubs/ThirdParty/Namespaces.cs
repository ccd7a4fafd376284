// Third-party stand-ins: the namespaces the game imports from outside libraries (bone animation, Spine, XLua and editor tools), declared with the members the game uses.
using UnityEngine;

namespace Bone2D
{
    /// <summary>A bone-animated character; animIndex picks the animation it plays.</summary>
    public class Armature : MonoBehaviour
    {
        public int animIndex;
    }
}

namespace XLua
{
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class LuaCallCSharpAttribute : System.Attribute { }
}

namespace Spine.Unity { public class SkeletonAnimation : MonoBehaviour { } }
namespace TFActionSheet { public class ActionSheet : MonoBehaviour { } }
namespace DEngine.UI { public class UIForm : MonoBehaviour { } }
namespace RuntimeInspectorNamespace { public class RuntimeInspector : MonoBehaviour { } }
namespace Pm2dLite { public class Pm2dLiteSprite : MonoBehaviour { } }
