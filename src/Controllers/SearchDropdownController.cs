using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Dravinor.Controllers
{
/// <summary>
/// Loads thesaurus keys from a CSV resource, builds an indented option tree and matches codes and
/// keywords, including through parent codes.
/// </summary>
public class SearchDropdownController
{
    private Dictionary<string, ThesaurusKey> thesaurusKeyDict = new Dictionary<string, ThesaurusKey>();

    public List<TreeNode> rootNodes = new List<TreeNode>();
    /// <summary>
    /// Never cleared here, so a later BuildHierarchyTree call skips every id that was already
    /// emitted.
    /// </summary>
    public HashSet<string> addedKeys = new HashSet<string>();
    private List<ThesaurusKey> keys = new List<ThesaurusKey>();
    private Dictionary<string, ThesaurusKey> keyMap = new Dictionary<string, ThesaurusKey>();
    private string csvFileName = "Cardioscape DCSR inventory - Thesaurus Data Structure";

    public class TreeNode
    {
        public ThesaurusKey Data { get; private set; }
        public List<TreeNode> Children { get; private set; }

        public TreeNode(ThesaurusKey data)
        {
            Data = data;
            Children = new List<TreeNode>();
        }
    }

    [Serializable]
    public class ThesaurusKey
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public List<string> SearchTerms { get; set; }
        public string ParentId { get; set; }
    }

public void LoadCSVAndParse()
{
    // Load the CSV file from the Resources folder
    TextAsset csvFile = Resources.Load<TextAsset>(csvFileName);

    if (csvFile == null)
    {
        Debug.LogError($"CSV file {csvFileName} not found in Resources.");
        return;
    }

    try
    {
        // Parse the CSV file into ThesaurusKeys
        keys = ParseCSV(csvFile.text);

        // Map keys by using the Id as a key
        foreach (ThesaurusKey key in keys)
        {
            keyMap[key.Id] = key;
        }

    }
    catch (System.Exception e)
    {
        Debug.LogError("Error processing the CSV file: " + e.Message);
    }
}


/// <summary>
/// Works only on keys added through AddAllThesaurusKey or AddThesaurusKeyWithAncestors. Nodes whose
/// parent is absent become roots, and roots stay in dictionary order.
/// </summary>
public List<string> BuildHierarchyTree()
{
    Dictionary<string, TreeNode> nodeDict = new Dictionary<string, TreeNode>();

    // Create TreeNode objects for each ThesaurusKey
    foreach (var pair in thesaurusKeyDict)
    {
        nodeDict[pair.Key] = new TreeNode(pair.Value);
    }

    // Connect nodes based on ParentId
    foreach (var pair in nodeDict)
    {
        var key = pair.Value.Data;
        if (!string.IsNullOrEmpty(key.ParentId) && nodeDict.ContainsKey(key.ParentId))
        {
            nodeDict[key.ParentId].Children.Add(pair.Value);
        }
        else
        {
            // rootNodes is appended to, never reset, so repeated calls accumulate roots.
            rootNodes.Add(pair.Value);
        }
    }

    // Traverse and build the options list
    List<string> options = new List<string>();
    foreach (var rootNode in rootNodes)
    {
        TraverseAndAdd(rootNode, 0, options);
    }

    return options;
}

private List<ThesaurusKey> ParseCSV(string csvText)
{
    List<ThesaurusKey> keys = new List<ThesaurusKey>();
    // Blank lines are dropped, so the row numbers in the warnings count only non-empty lines.
    string[] rows = csvText.Split(new[] { "\r\n", "\r", "\n" }, System.StringSplitOptions.RemoveEmptyEntries);

    if (rows.Length <= 1)
    {
        Debug.LogError("CSV file contains no data or only a header row.");
        return keys;
    }

    // The header is split on bare commas. Column names must match exactly and case-sensitively:
    // id, description, searchTerms, parentId.
    string[] header = rows[0].Split(',');

    for (int i = 1; i < rows.Length; i++)
    {
        string[] columns = SplitCSVRow(rows[i]);
        // Rows whose field count differs from the header are skipped. A trailing empty field
        // counts, so "a,b," yields three fields.
        if (columns.Length != header.Length)
        {
            Debug.LogWarning($"Row {i + 1} has an unexpected number of columns.");
            continue;
        }

        string id = GetColumnValue(columns, header, "id");
        string description = GetColumnValue(columns, header, "description");
        string searchTerms = GetColumnValue(columns, header, "searchTerms");
        string parentId = GetColumnValue(columns, header, "parentId");

        if (string.IsNullOrWhiteSpace(id) || string.IsNullOrWhiteSpace(description))
        {
            Debug.LogWarning($"Row {i + 1} is missing required fields.");
            continue;
        }

        var key = new ThesaurusKey
        {
            Id = id,
            Description = description,
            SearchTerms = string.IsNullOrEmpty(searchTerms) ? new List<string>() : new List<string>(searchTerms.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries)),
            ParentId = parentId,
        };

        keys.Add(key);
    }

    return keys;
}


/// <summary>
/// Commas inside quotes stay in the field, and the quote marks themselves are dropped. For example,
/// A1,"x, y",P gives A1 | x, y | P. A quote after a backslash is kept, together with the backslash.
/// </summary>
private string[] SplitCSVRow(string row)
{
    List<string> fields = new List<string>();
    string currentField = string.Empty;
    bool inQuotes = false;

    foreach (char c in row)
    {
        if (c == '\"' && (currentField.Length == 0 || currentField[currentField.Length - 1] != '\\'))
        {
            inQuotes = !inQuotes;
            continue;
        }

        if (c == ',' && !inQuotes)
        {
            fields.Add(currentField.Trim());
            currentField = string.Empty;
        }
        else
        {
            currentField += c;
        }
    }

    // The last field is kept even when empty, as a root key's empty parentId is.
    fields.Add(currentField.Trim());

    return fields.ToArray();
}

private string GetColumnValue(string[] columns, string[] header, string columnName)
{
    int columnIndex = System.Array.IndexOf(header, columnName);
    if (columnIndex < 0 || columnIndex >= columns.Length)
    {
        return string.Empty;
    }
    return columns[columnIndex];
}


    public ThesaurusKey GetThesaurusKey(string code)
    {
        if (keyMap.ContainsKey(code))
        {
            return keyMap[code];
        }
        return null;
    }

    // Add all ids in the map to thesaurusKeyDict and include their ancestors
    public void AddAllThesaurusKey()
    {
        foreach (var pair in keyMap)
        {
            AddThesaurusKeyWithAncestors(pair.Key);
        }
    }

    // Add an ThesaurusKey to thesaurusKeyDict by looking it up in keyMap and including its ancestors
    public void AddThesaurusKeyWithAncestors(string id)
    {
        // Stopping on an id that is already present also ends recursion when parent links form a
        // cycle.
        if (string.IsNullOrEmpty(id) || thesaurusKeyDict.ContainsKey(id))
        {
            return; // Prevents circular inclusion
        }

        var key = GetThesaurusKey(id);
        if (key != null)
        {
            thesaurusKeyDict[id] = key;

            // Add its parent if it exists
            if (!string.IsNullOrEmpty(key.ParentId))
            {
                AddThesaurusKeyWithAncestors(key.ParentId);
            }
        }
        else
        {
            Debug.LogWarning($"ThesaurusKey with Id '{id}' not found.");
        }
    }

    private void TraverseAndAdd(TreeNode node, int depth, List<string> options)
    {
        if (node == null || addedKeys.Contains(node.Data.Id)) return;

        // Three spaces per level. At depth 2 this gives six spaces, then "C12 - Desc".
        string option = new string(' ', depth * 3) + node.Data.Id + " - " + node.Data.Description;
        options.Add(option);
        addedKeys.Add(node.Data.Id);

        // Sort children alphabetically by description and recursively traverse them
        node.Children.Sort((a, b) => string.Compare(a.Data.Description, b.Data.Description, System.StringComparison.Ordinal));
        foreach (var child in node.Children)
        {
            TraverseAndAdd(child, depth + 1, options);
        }
    }

    /// <summary>
    /// True when the codes are equal, or when value's node lies under selection's node. The tree
    /// must already be built.
    /// </summary>
    public bool CheckIPCCCMatch(string value, string selection)
    {
        if (value.Equals(selection))
        {
            return true;
        }
        else if (IsDescendant(FindNodeById(selection), FindNodeById(value)))
        {
            return true;
        }
        return false;
    }

    public bool CheckKeywordMatch(string ipcccString, string keyword)
    {
        // Takes the text before the first " - " and removes tabs and the spaces that indent a
        // child node. The tree lookup ignores case, but the keyMap lookup that follows is
        // case-sensitive.
        var ipcccKeyWithTag = ipcccString.Split(" - ");
        var ipcccKey = ipcccKeyWithTag[0].Replace("\t","").Trim();

        if (FindNodeById(ipcccKey) == null)
        {
            Logger.LogDebug($"ipcccString - code not found");
            return false;
        }

        if (HasSearchTermStartingWith(ipcccKey, keyword))
        {
            return true;
        }
        
        return false;

    }

    private TreeNode FindNodeById(string id)
    {
        // Check if the rootNodes list is empty
        if (string.IsNullOrEmpty(id) || rootNodes == null || rootNodes.Count == 0)
        {
            return null; // Early return if no root nodes to search
        }

        // Use a queue for breadth-first search to find the node by id
        var queue = new Queue<TreeNode>();

        // Initialize the queue with all root nodes
        foreach (var rootNode in rootNodes)
        {
            queue.Enqueue(rootNode);
        }

        while (queue.Count > 0)
        {
            var currentNode = queue.Dequeue();

            // If the current node's id matches the id we're looking for, return it
            if (currentNode.Data.Id.Equals(id, System.StringComparison.OrdinalIgnoreCase))
            {
                return currentNode;
            }

            // Otherwise, enqueue all children of the current node
            foreach (var child in currentNode.Children)
            {
                queue.Enqueue(child);
            }
        }

        // If no matching node is found after searching all nodes, return null
        return null;
    }

    private bool IsDescendant(TreeNode parent, TreeNode child)
    {
        if (parent == null || child == null)
        {
            return false;  // Handle null nodes
        }

        // A node is not its own descendant, so equal codes are handled by the caller.
        if (parent == child)
        {
            return false;  // Prevent a node being its own descendant
        }

        var queue = new Queue<TreeNode>();
        var visited = new HashSet<string>(); // Track visited nodes to avoid cycles

        queue.Enqueue(parent);
        visited.Add(parent.Data.Id);
        while (queue.Count > 0)
        {
            var currentNode = queue.Dequeue();

            // Check all the children of the current node
            foreach (var grandchild in currentNode.Children)
            {
                if (grandchild == child)
                {
                    return true;  // Found the child as a descendant
                }

                // Add child to queue only if it hasn't been visited
                if (!visited.Contains(grandchild.Data.Id))
                {
                    queue.Enqueue(grandchild);
                    visited.Add(grandchild.Data.Id);
                }
            }
        }

        return false;  // Child is not a descendant
    }

    /// <summary>
    /// Search terms match by prefix, the key's own description matches by case-insensitive
    /// substring, and ancestors are checked only by search terms. For example, "ven" matches the
    /// term "ventricle".
    /// </summary>
    public bool HasSearchTermStartingWith(string id, string value, bool ignoreCase = true)
    {
        // Validate input
        if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(value))
        {
            Debug.LogWarning("Id or value is null or empty.");
            return false;
        }

        // Check if the ThesaurusKey exists for the given Id
        if (!keyMap.ContainsKey(id))
        {
            Debug.LogWarning($"ThesaurusKey with Id '{id}' does not exist.");
            return false;
        }

        var thesaurusKey = keyMap[id];

        // Search for a match in searchTerms (case-insensitive option)
        StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
        if (thesaurusKey.SearchTerms != null &&
            thesaurusKey.SearchTerms.Any(term => term.StartsWith(value, comparison)))
        {
            return true;
        }

        if (thesaurusKey.Description.ToLower().Contains(value.ToLower()))
        {
            return true;
        }

        // Check ancestors
        var currentParentId = thesaurusKey.ParentId;
        while (!string.IsNullOrEmpty(currentParentId))
        {
            if (!keyMap.ContainsKey(currentParentId))
            {
                Debug.LogWarning($"ParentId '{currentParentId}' does not exist in keyMap.");
                break;
            }

            var parentKey = keyMap[currentParentId];

            // Search for a match in parent's searchTerms
            if (parentKey.SearchTerms != null &&
                parentKey.SearchTerms.Any(term => term.StartsWith(value, comparison)))
            {
                return true;
            }

            // Move up to the next parent
            currentParentId = parentKey.ParentId;
        }


        // If no match is found
        return false;
    }
}
}
