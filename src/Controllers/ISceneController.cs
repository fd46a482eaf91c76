using System.Collections.Generic;
using UnityEngine.UIElements;

namespace Dravinor.Controllers
{
    /// <summary>
    /// The controller at the top of a scene. It holds the scene's UI documents by the name of their
    /// root element, so controllers below it can find a document by name.
    /// </summary>
    public interface ISceneController
    {
        Dictionary<string, UIDocument> UiDocumentReferences { get; }
    }
}
