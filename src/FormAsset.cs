/*
 * Holds the values of an asset form as public mutable fields with no validation; the setters only
 * assign. Voxel sizes start at 1.0 and assetType at "Surface".
 */
using Dravinor;
using UnityEngine;
using Dravinor.Models;
using System.Collections.Generic;

public class FormAsset 
{
    public AssetModel asset;

    public string assetType = "Surface";
    public string assetSubType = "";
    public string assetName = "";
    public bool isEditAssetName = true;
    public string ipccc = "";
    public string[] selectedFiles;
    public string seriesMetadata;
    public List<string> seriesChoices;

    public float imageWidth;
    public float imageHeight;
    public float numSlices;
    public float voxelSizeX = 1.0f;
    public float voxelSizeY = 1.0f;
    public float voxelSizeZ = 1.0f;

    public void SetName(string text)
    {
        assetName = text;
    }

    public void SetAsset(AssetModel data)
    {
        asset = data;
    }

    public void ResetSelectedFiles()
    {
        // Sets null rather than an empty array, so readers of selectedFiles must check for null.
        selectedFiles = null;
    }
}
