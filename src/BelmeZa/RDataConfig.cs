using System.Collections.Generic;
using UnityEngine;

namespace BelmeZa
{
    /// <summary>
    /// Structure containing our datas
    /// </summary>
    public class RDataConfig : ScriptableObject
    {
        /// <summary>
        /// Class used to saved RData informations in the Dictionary
        /// </summary>
        [System.Serializable]
        public class RDataInfos
        {
			/// <summary>
			/// Sets the Infos of the RDataValue including the unique Generated ID.
			/// </summary>
			/// <param name="aGUID">Generated String value.</param>
			/// <param name="aValue">Name, Path and Type of the Unity Object. </param>
			public RDataInfos(string aGUID, RDataValue aValue){
				m_RDataGUID = aGUID;
				m_Value = aValue;
            }

            public string m_RDataGUID;
            public RDataValue m_Value;
        }
        /// List containing RData which will be saved in the Dictionary.
        public List<RDataInfos> m_RDataConfig = new List<RDataInfos>();
    }
}
