// Stand-in for UnityEngine.UIElements.VisualTreeAsset (Unity UI Toolkit): a parsed .uxml file; each clone builds fresh elements.
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    public class VisualTreeAsset : ScriptableObject
    {
        internal XElement root;
        internal string filePath;

        internal static VisualTreeAsset FromFile(string path)
        {
            var asset = new VisualTreeAsset
            {
                root = XDocument.Load(path, LoadOptions.SetLineInfo).Root,
                filePath = Path.GetFullPath(path),
            };
            asset.name = Path.GetFileNameWithoutExtension(path);
            return asset;
        }

        internal static VisualTreeAsset FromText(string uxml, string name = null)
        {
            var asset = new VisualTreeAsset { root = XDocument.Parse(uxml, LoadOptions.SetLineInfo).Root };
            if (name != null) asset.name = name;
            return asset;
        }

        public TemplateContainer Instantiate()
        {
            var tc = new TemplateContainer(name, this);
            CloneTree(tc);
            return tc;
        }

        public TemplateContainer Instantiate(string bindingPath)
        {
            var tc = Instantiate();
            tc.bindingPath = bindingPath;
            return tc;
        }

        public TemplateContainer CloneTree() => Instantiate();

        public TemplateContainer CloneTree(string bindingPath) => Instantiate(bindingPath);

        public void CloneTree(VisualElement target) => CloneTree(target, out _, out _);

        public void CloneTree(VisualElement target, out int firstElementIndex, out int elementAddedCount)
        {
            if (target == null) throw new System.ArgumentNullException(nameof(target));
            int before = target.childCount;
            // Each clone walks the stored XML again and reopens template and style files. Unity
            // clones from data prepared at import.
            UxmlLoader.CloneInto(this, target);
            firstElementIndex = before;
            elementAddedCount = target.childCount - before;
        }

        public IEnumerable<VisualTreeAsset> templateDependencies => UxmlLoader.Templates(this);

        public IEnumerable<StyleSheet> stylesheets => UxmlLoader.StyleSheets(this);
    }
}
