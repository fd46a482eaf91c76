/*
 * Holds a label's name, visibility and two end points, and serializes them to JSON by wrapping
 * each Vector3 in a Vector3Data, which converts back through ToVector3 when the JSON constructor
 * runs. A view model is created lazily and cached per label, and both ShallowCopy overloads copy
 * the data fields but not that view model.
 */
using Dravinor.Base;
using Dravinor.Models;
using Dravinor.Tasks;
using Newtonsoft.Json;
using System;
using UnityEngine;

namespace Dravinor.Data
{
    public class LabelModel : Model
    {
        private const string DEFAULT_LABEL_TEXT = "Label";

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Visibility")]
        public bool Visibility { get; set; }

        //Nested serializable data - That is, fields which are no native to Newtonsoft serialization. 
        [JsonProperty("StartPos")]
        private Vector3Data StartPosData 
        {
            // Built fresh on each read, so serialization writes the current StartPos; the property
            // has no setter, so it serves output only.
            get { return new Vector3Data(StartPos); }
        }

        [JsonProperty("EndPos")]
        private Vector3Data EndPosData
        {
            get { return new Vector3Data(EndPos); }
        }

        public Vector3 StartPos { get; private set; }
        public Vector3 EndPos { get; private set; }
        public string AssetId { get; set; }

        //Json file constructor. Nested Vector3Data types must be provided
        [JsonConstructor]
        public LabelModel(string name, Vector3Data startPosData, Vector3Data endPosData, bool visible = true) : 
            base(null, LoadStatus.NotLoaded, SaveStatus.NotSaved)
        {
            this.Name = name;
            // Both Vector3Data arguments must be non-null, since ToVector3 is called on them
            // directly.
            this.StartPos = startPosData.ToVector3();
            this.EndPos = endPosData.ToVector3();
            this.Visibility = visible;
        }

        //Set-wise constructor.
        public LabelModel(string name = DEFAULT_LABEL_TEXT, Vector3 startPos = default, 
            Vector3 endPos = default, bool visible = true) : base(null, LoadStatus.NotLoaded, SaveStatus.NotSaved)
        {
            this.Name = name;
            this.StartPos = startPos;
            this.EndPos = endPos;
            this.Visibility = visible;
        }

        public LabelViewModel GetViewModel()
        {
            //Lazy initialization
            if (viewModel == null)
            {
                // Created on first request and reused afterwards, so repeated calls return the
                // same LabelViewModel for this label.
                viewModel = new LabelViewModel(this);
            }

            return viewModel;
        }

        public override CoroutineTask LoadFromServer()
        {
            throw new NotImplementedException();
        }

        public override void LoadFromCache() 
        {
            throw new NotImplementedException();
        }

        public override CoroutineTask UpdateToServerTask()
        {
            throw new NotImplementedException();
        }

        public override CoroutineTask UploadToServerTask()
        {
            throw new NotImplementedException();
        }

        public LabelModel ShallowCopy()
        {
            // Goes through the set-wise constructor, so the copy starts NotLoaded and NotSaved
            // with no view model; AssetId is copied separately because that constructor does not
            // take it.
            LabelModel _newLabel = new LabelModel(this.Name, this.StartPos, this.EndPos, this.Visibility);
            _newLabel.AssetId = this.AssetId;
            return _newLabel;
        }

        public void ShallowCopy(LabelModel targetLabel)
        {
            // Overwrites every data field of the target, including its private-set positions, but
            // leaves the target's view model and statuses untouched.
            targetLabel.Name = this.Name;
            targetLabel.StartPos = this.StartPos;
            targetLabel.EndPos = this.EndPos;
            targetLabel.Visibility = this.Visibility;
            targetLabel.AssetId = this.AssetId;
        }

        private LabelViewModel viewModel;

        //Serializable intermediate type for Vector3 as not natively supported by Newtonsoft
        public class Vector3Data : Serializable
        {
            [JsonProperty]
            public float X;
            [JsonProperty]
            public float Y;
            [JsonProperty]
            public float Z;

            public Vector3Data(Vector3 vector3)
            {
                // Copies the components one to one, so for example (1, 2, 3) becomes X=1, Y=2, Z=3
                // and ToVector3 returns (1, 2, 3) again.
                X = vector3.x;
                Y = vector3.y;
                Z = vector3.z;
            }

            public Vector3 ToVector3()
            {
                return new Vector3(X, Y, Z);
            }
        }
    }
}
