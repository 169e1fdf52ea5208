/*
 * Converts a sequence-setup CommonLibrarySetting into a new message-library CommonLibrarySetting
 * by passing a fixed table of property paths, built in the constructor, to CopyValue.CopyTo.
 */
using System;
using System.Collections.Generic;

namespace DRADEVIO.OpenAPISDK.SequenceSetupLibrary.V1_0.Convert
{
    class InitCommonLibrarySettingParameter
    {
        /// <summary>
        /// Each row holds two path strings, and in both rows the two columns are identical.
        /// </summary>
        private string[,] ParameterTable;
        /// <summary>
        /// InitCommonLibrarySettingParameterクラス
        /// </summary>
        public InitCommonLibrarySettingParameter()
        {
            this.ParameterTable = new string[,]{
                {"CommonLibrarySetting.LogInfo" , "CommonLibrarySetting.LogInfo"},
                {"CommonLibrarySetting.CheckDataInfo" , "CommonLibrarySetting.CheckDataInfo"},
            };
        }

        public MessageSetup1_0Library.IF.CommonLibrarySettingNS.CommonLibrarySetting ToMessage(SequenceSetupLibrary.IF.CommonLibrarySettingNS.CommonLibrarySetting input)
        {
            MessageSetup1_0Library.IF.CommonLibrarySettingNS.CommonLibrarySetting output = new MessageSetup1_0Library.IF.CommonLibrarySettingNS.CommonLibrarySetting();
            // Each call creates and returns a new output object.
            new CopyValue().CopyTo(true, this.ParameterTable, input, output);
            return output;
        }
    }
}
