// Stand-in for namespaces the code imports and uses nothing from: empty declarations, compiled into Tick, so the imports resolve.
namespace LitJson { }
namespace FacebookPlatform { }
namespace UnityEngine.SmartLocalization { }
namespace TickCore { }
namespace Tick.Core { }
namespace ContractsUnity.GameUnityContracts { }
namespace Parsing { }
namespace TickShared.Signaling { }
namespace WebSocketSharp.Net { }
namespace WebSocketSharp.Server { }
