/*
 * Serializable settings holding one flag, default true, exposed as a property, stating whether the
 * camera may process input.
 */
using System;
using UnityEngine;

namespace	RTG
{
	[Serializable]
	public class	CameraSettings : Settings
	{
		// Interface -------------------------------------------------------

		public	bool	CanProcessInput
		{
			get	{ return _canProcessInput; }
			set	{ _canProcessInput = value; }
		}

		[SerializeField] bool	_canProcessInput = true;
	}
}
