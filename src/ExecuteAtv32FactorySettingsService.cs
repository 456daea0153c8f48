using System;
using System.Collections.Generic;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Architecture;
using FunctionsManager.Architecture;
using DD.FM;
using DD.ProtMgr.Architecture;
using ParametersManager.Valorizations.Parameters;
using ParametersManager.Valorizations.Model;
using DD.SysDev.Architecture;
using DD.SysDev.Device;
using Atv32FactorySettings;
using ParametersManager.Valorizations.Groups;
using System.Windows.Forms;
using System.Threading;
using ParametersManager.Valorizations.Configurations;
using GUIDeviceLibrary.SafetyPopup;
using ATV32ParametersManager;

namespace Atv32FactorySettings
{
    /// <summary>
    /// This function service executes a run of the factory settings.
    /// </summary>
    internal class ExecuteAtv32FactorySettingsService : FunctionService
    {
        ///<summary>
        ///GUI identifier of this service.
        ///</summary>
        private const String _ServiceId = "ExecuteAtv32FactorySettingsService";

        ///<summary>
        ///FunctionalModel identifier of this service.
        ///</summary>
        private const String _functionalModelId = "ExecuteAtv32FactorySettingsService";

        /// <summary>
        /// Group of the parameters whose values are read back from the drive.
        /// </summary>
        private const string PARAMETER_VALUES_TO_UPDATE_FROM_DRIVE_GROUP = "ParameterValuesToUpdateFromDrive";

        /// <summary>
        /// Path of the parameters manager brick.
        /// </summary>
        private const string BRICK_PATH = "ATV32#DEV#Drive#DeviceModule.CD.ParameterModel";

        private const string MODEL_ID = "DeviceParameters";
        private const string CONFIGURATION_ID = "RAM";
        private const string PARAMETER_ID = "CGTY";
        private const string VALUE_ID = "Value";

        /// The parameter FCS
        private const string FCS_PARAMETER_ID = "FCS";

        private const string ATTRIBUTE_VALUE = "Value";

        private const string WARNINGLABEL_PATH = "MDL#Environment|CFG#DTMStatusBar|PRM#WarningMessage_Area|ATB#label.Text";
        private StringAttribute warningLabelAttribute;

        private const string CNFS_PARAMETER_PATH = "MDL#DeviceParameters|CFG#RAM|PRM#CNFS|ATB#Value";

        private const string CURRENTOPERATION_LABEL = "MDL#Environment|CFG#DTMStatusBar|PRM#CurrentOperation_Area|ATB#label.Text";
        private StringAttribute currentOperationLabelAttribute;

        private ParametersManagerBrick pmBrick;
        private IAttribute downloadStatus;

        private const string CONFIGURATION_DOWNLOAD_PATH = "MDL#DeviceParameters|CFG#ConfDownload|PRM#DownloadStatus|ATB#Value";
        private const string CGTY_PARAMETER_PATH = "MDL#DeviceParameters|CFG#RAM|PRM#CGTY|ATB#Value";
        private IAttribute CGTY_Attribute;

        private IParameter ParameterFRY;

        ///<summary>Whether an ATV Logic program exists on the device</summary>
        private bool bATVLogicProgExists = false;

        private const string WRITE_PARAM_SYNCHRO_SERVICE_ID = "WriteSynchronizedParameter";

        /// <summary>
        /// Maximum number of parameters per non consecutive read request.
        /// </summary>
        private const int READ_NON_CONSECUTIVE_NBER_PARAM_MAX = 24;

        private const string MPTSValueAttributePath = "MDL#Environment|CFG#MotorReferenceMapping|PRM#MPTS|ATB#value";
        /// <summary>
        /// Both "-1" and "0" select the standard drive safety screen.
        /// </summary>
        private const string MPTS_None = "-1";
        private const string MPTS_FactorySettingsValue = "0";

        private IParameter cnfsParam;
        private IAttribute confModeAttribute;

        /// <summary>
        /// Message type used by the ResultFromFactorySettings screen
        /// to decide the image to show in case of an error.
        /// </summary>
        private DialogMessageType messageType;

        /// <summary>
        /// the FactorySettings Option of Atv32FactorySettingsCP.
        /// </summary>
        protected Atv32FactorySettingOption m_FactorySettingsOption;

        private readonly IDeviceBrick systemDevice;

        /// the FunctionsManagerBrick
        private readonly FunctionsManagerBrick functionManager;

        /// <summary>
        /// protocolsManager.
        /// </summary>
        protected readonly IProtocolsManagerPort protocolsManager;
        private FactorySettingsOnline factorySettingsOnline;

        // Add for FCS Zallanex
        private ushort FRYValue;
        private bool m_bResult;
        private String m_ErrorMessage;

        /// <summary>
        /// Set once DefineZallanexFCS succeeds.
        /// </summary>
        public bool defaultFCSDefine;
        // End Add for FCS Zallanex

        //Parameter Stop
        private BooleanAttribute parameterStopAttribute;

        private readonly SafetyMessages safetyMsgs = new SafetyMessages();

        /// <summary>
        /// Parameters already written during the current read-back.
        /// </summary>
        private IList<IParameter> ChangedParameters = new List<IParameter>();

        /// <summary>
        /// Initializes a new instance of the ExecuteAtv32FactorySettings class.
        /// </summary>
        /// <param name="serviceOwner">The owner of this service.</param>
        public ExecuteAtv32FactorySettingsService(IArchitectureElement serviceOwner)
            : base(_ServiceId, _functionalModelId, serviceOwner)
        {
            this.systemDevice = this.GetRootDevice((DeviceBrick)serviceOwner);
            this.protocolsManager = this.systemDevice.ProtocolsManager;
            this.functionModelId = _functionalModelId;

            this.functionManager = this.systemDevice.Kernel.ElementsProvider.GetElement<FunctionsManagerBrick>(
                "ATV32#FunctionModule#FunctionModule.DD.UserFunctions");

            this.m_FactorySettingsOption = new Atv32FactorySettingOption();
            this.m_ErrorMessage = ATV32ExeFactorySettings.Properties.Resources.ErrorNoError;
            this.messageType = DialogMessageType.MESSAGE_NO_ERROR;
            this.defaultFCSDefine = false;
        }

        /// <summary>
        /// Gets the root device of the given device brick.
        /// </summary>
        protected DD.SysDev.Architecture.IDeviceBrick GetRootDevice(DD.SysDev.Architecture.DeviceBrick _deviceBrick)
        {
            IDeviceBrick device = _deviceBrick;
            // Stops at a missing parent or at a device that is its own parent. The second case
            // would otherwise loop forever.
            while ((device.ParentDevice != null) && (device.ParentDevice != device))
            {
                device = device.ParentDevice;
            }
            return device;
        }

        /// <summary>
        /// Check before execute any FCS
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public override bool BeforeRun(params object[] arguments)
        {
            // factorySettingsOnline is created here, and ExecuteFunction uses it through
            // PrepareBeforeFCS and ExecuteFactorySettingsOnline. This must therefore run before
            // ExecuteFunction.
            factorySettingsOnline = new FactorySettingsOnline(this.kernel, systemDevice);
            return base.BeforeRun(String.Empty);
        }

        /// <summary>
        /// To define a valid FCS value for all ranges
        /// </summary>
        /// <returns></returns>
        public bool DefineZallanexFCS()
        {
            // Any exception, including a null CGTY attribute, returns false. defaultFCSDefine then
            // stays false, so this is retried on the next run.
            try
            {
                //#2.3.5 Rev04 rajout du param CGTY comme ATV71
                CGTY_Attribute = this.pmBrick.parameterManagerPort.GetElement(CGTY_PARAMETER_PATH) as IAttribute;

                //When Param CGTY is Customized it's again restore all Factory settings
                if (CGTY_Attribute.AsString() == "CUS")
                {
                    //Make copy for uploading FTPC Personalized Param in HMI Device
                    XMLFactorySettings.ApplyFactorySettings(systemDevice, XMLFactorySettings.FactorySettingsCopyMode.eFCSCustomCopyFromFTPToHMI);

                    //Make copy for uploading Personalized Param in ARIANE from HMI Device FTPC
                    XMLFactorySettings.ApplyFactorySettings(systemDevice,
                        XMLFactorySettings.FactorySettingsCopyMode.eFCSCustomCopyFromHMIToDrive);

                }

                return true;

            }
            catch
            {
                return false;
            }
        }

        /// <summary>Executes the function.</summary>
        /// <returns>true when succeeded, otherwise false</returns>
        protected override bool ExecuteFunction()
        {
            // Stays true when the user cancels or the brick is missing. Only failed steps and a No
            // on the ATV Logic warning return false.
            this.m_bResult = true;
            bool bChoiceOk = false;
            ATV32FunctionsTools.PleaseDialogBoxManager pleaseScreenManager = null;
            pmBrick = this.kernel.ElementsProvider.GetElement<ParametersManagerBrick>(BRICK_PATH);
            if (pmBrick != null)
            {
                downloadStatus = pmBrick.parameterManagerPort.GetElement(
                    CONFIGURATION_DOWNLOAD_PATH) as IAttribute;

                // MPTS "-1" or "0" shows the standard drive safety screen; any other value shows
                // the bundle screen. A null attribute shows no screen, so bChoiceOk stays false
                // and nothing is reset.
                IAttribute mptsAttribute = this.systemDevice.ExtraDataParametersManager.GetAttribute(MPTSValueAttributePath);
                if (mptsAttribute != null)
                {
                    if ((mptsAttribute.AsString() == MPTS_None) || (mptsAttribute.AsString() == MPTS_FactorySettingsValue))
                    {
                        object[] safetyScreenResult = functionManager.DisplayComplexDialogBoxNoBorder("SafetyScreenId", new object[] { "Standard" });
                        if (safetyScreenResult != null)
                        {
                            // The dialog returns "1" in its first element when the user clicks
                            // Continue; anything else cancels.
                            string safetyScreenChoice = safetyScreenResult[0].ToString();
                            if (safetyScreenChoice == "1") // User has click on Continue for standalone drive safety message
                                bChoiceOk = true;
                        }

                    } else
                    {
                        object[] safetyScreenResult = functionManager.DisplayComplexDialogBoxNoBorder("SafetyScreenId", new object[] { "Bundle" });
                        if (safetyScreenResult != null)
                        {
                            string safetyScreenChoice = safetyScreenResult[0].ToString();
                            if (safetyScreenChoice == "1") // User has click on Continue for dedicated card safety message
                                bChoiceOk = true;
                            
                        }
                    }
                }

                if (bChoiceOk)
                {
                    // The main panel fills m_FactorySettingsOption. ShouldATVLogicReset,
                    // FactoryImpact and ExecuteFactorySettingsSelectedGroups all read it, so they
                    // must run after this.
                    bChoiceOk = bChoiceOk && ATV32FactorySettingsMainPanel.ShowModal(this.kernel, m_FactorySettingsOption)
                             == ATV32FactorySettingsMainPanel.ModalResult.mrOk;
                    if (bChoiceOk && (downloadStatus != null))
                    {
                        // Serializes this whole reset with any other code that locks the same
                        // download status attribute.
                        lock (downloadStatus)
                        {
                            bATVLogicProgExists = false;
                            // Answering No here returns false before the wait dialog opens and
                            // before anything is written, so there is nothing to undo.
                            if (ShouldATVLogicReset())
                            {
                                bATVLogicProgExists = CheckATVLogicProgramExists();
                                if (bATVLogicProgExists)
                                {
                                    if (WarnOnResetATVLogicProgram() == DD.FM.MsgBt.MSG_NO)
                                        return false;
                                }
                            }

                            // Computed once here, then used by the online and offline FRY writes
                            // and by WriteKEYParamSCH.
                            FRYValue = FactoryImpact();

                            pleaseScreenManager = new ATV32FunctionsTools.PleaseDialogBoxManager((DeviceBrick)systemDevice);
                            pleaseScreenManager.LaunchWaitDialogBox();

                            // Once DefineZallanexFCS succeeds, it is not run again for the
                            // lifetime of this service instance.
                            if (this.defaultFCSDefine == false)
                            {
                                this.defaultFCSDefine = DefineZallanexFCS();
                            }

                            // Steps chain through m_bResult. A failed PrepareBeforeFCS skips the
                            // online step, and the offline step runs only when the online step
                            // succeeded. When not online, the online step returns true without
                            // contacting the drive.
                            this.m_bResult = this.m_bResult && PrepareBeforeFCS();
                            this.m_bResult = this.m_bResult && ExecuteFactorySettingsOnline();
                            if (this.m_bResult)
                            {
                                this.m_bResult = this.m_bResult && ExecuteFactorySettingsOffline();

                                #region bug 85895 "Select Parameters" do nothing in Online with CP 35022 or more
                                // Runs after the offline reset whenever the online step succeeded.
                                // Its outcome does not affect m_bResult.
                                ExecuteFactorySettingsSelectedGroups();
                                #endregion

                            }

                            //Update inconsistent speed parameters[BUG 5033 PTIT1114827]
                            ATV32ParametersManagerBrick ps3Brick = (ATV32ParametersManagerBrick)pmBrick;
                            // If consistency cannot be disabled, the read-back is skipped and
                            // m_bResult keeps the value from the reset steps. Otherwise the
                            // read-back runs and its result is combined with m_bResult, so a
                            // failed reset still returns false.
                            if (ps3Brick.DisableConsistency())
                            {
                                try
                                {
                                    // wait for first configuration task will be executed (if any)
                                    Thread.Sleep(3000);
                                    // The 3000 ms pause gives a pending configuration task time to
                                    // run before values are read back.
                                    this.m_bResult = UpdateInconsistentParameterValues() && this.m_bResult;
                                }
                                finally
                                {
                                    // Consistency is re-enabled even when the read-back throws.
                                    ps3Brick.EnableConsistency();
                                }
                            }


                            //Retrieve normal states for Valeurs Courantes
                            RetrieveAfterFCS();

                            // Run only when the service is registered.
                            if (this.kernel.ServicesManager.SynchronousServiceRegistered("SetCurrentControlParameters"))
                            {
                                this.kernel.ServicesManager.ExecuteInternalService("SetCurrentControlParameters");
                            }

                            pleaseScreenManager.CloseWaitDialogBox();

                            ShowFactorySettingsResult();
                        }
                    }
                }
            }

            return this.m_bResult;
        }

        private bool ShouldATVLogicReset()
        {
            int iSelection = 0;
            if ((m_FactorySettingsOption.CpConcernedParameters & Atv32FactorySettingOption.eConcernedParameters.cpAllParameters) ==
                               Atv32FactorySettingOption.eConcernedParameters.cpAllParameters)
            {
                iSelection |= 0x01;
            }
            else
            {
                if ((m_FactorySettingsOption.CpConcernedParameters & Atv32FactorySettingOption.eConcernedParameters.cpDriveConf) ==
                                   Atv32FactorySettingOption.eConcernedParameters.cpDriveConf)
                    iSelection |= 0x02;
            }


            // Also assigns the CGTY_Attribute field. ExecuteFactorySettingsOffline reads that
            // field without fetching it, so this call must happen first.
            CGTY_Attribute = this.pmBrick.parameterManagerPort.GetElement(CGTY_PARAMETER_PATH) as IAttribute;

            if (CGTY_Attribute.AsString() == "CUS")
            {
                // True only for a customized CGTY with All parameters or Drive configuration
                // selected. iSelection is 0x01 when All parameters is set; otherwise it is 0x02
                // when Drive configuration is set, and 0 when neither is.
                if ((iSelection == 0x01) || (iSelection == 0x02))
                {
                    return true;
                }
            }

            return false;
        }

        private void ExecuteFactorySettingsSelectedGroups()
        {
            if (pmBrick is ATV32ParametersManagerBrick)
            {
                ATV32ParametersManagerBrick ps3Brick = pmBrick as ATV32ParametersManagerBrick;
                // If consistency cannot be disabled, no sector copy is applied. Each selected
                // sector's factory copy is applied independently.
                if (ps3Brick.DisableConsistency())
                {
                    try
                    {
                        if ((m_FactorySettingsOption.CpConcernedParameters & Atv32FactorySettingOption.eConcernedParameters.cpAllParameters) ==
                               Atv32FactorySettingOption.eConcernedParameters.cpAllParameters)
                        {
                            XMLFactorySettings.ApplyFactorySettings(systemDevice, XMLFactorySettings.FactorySettingsCopyMode.eFSSCopyFACtoMEM);
                        }

                        if ((m_FactorySettingsOption.CpConcernedParameters & Atv32FactorySettingOption.eConcernedParameters.cpDriveConf) ==
                            Atv32FactorySettingOption.eConcernedParameters.cpDriveConf)
                        {
                            XMLFactorySettings.ApplyFactorySettings(systemDevice, XMLFactorySettings.FactorySettingsCopyMode.eFSSCopyDriveConfFACtoMEM);

                        }

                        if ((m_FactorySettingsOption.CpConcernedParameters & Atv32FactorySettingOption.eConcernedParameters.cpMotorControl) ==
                            Atv32FactorySettingOption.eConcernedParameters.cpMotorControl)
                        {
                            XMLFactorySettings.ApplyFactorySettings(systemDevice, XMLFactorySettings.FactorySettingsCopyMode.eFSSCopyMotorControlFACtoMEM);

                        }

                        if ((m_FactorySettingsOption.CpConcernedParameters & Atv32FactorySettingOption.eConcernedParameters.cpCommunication) ==
                            Atv32FactorySettingOption.eConcernedParameters.cpCommunication)
                        {
                            XMLFactorySettings.ApplyFactorySettings(systemDevice, XMLFactorySettings.FactorySettingsCopyMode.eFSSCopyCommunicationFACtoMEM);

                        }

                        if ((m_FactorySettingsOption.CpConcernedParameters & Atv32FactorySettingOption.eConcernedParameters.cpDisplayConf) ==
                            Atv32FactorySettingOption.eConcernedParameters.cpDisplayConf)
                        {
                            XMLFactorySettings.ApplyFactorySettings(systemDevice, XMLFactorySettings.FactorySettingsCopyMode.eFSSCopyDisplayConfFACtoMEM);

                        }
                    }
                    finally
                    {
                        ps3Brick.EnableConsistency();
                    }
                }
            }
        }

        /// <summary>
        /// Restores the normal states after the factory settings
        /// </summary>
        /// <returns>If the function succeeds, the return value is true</returns>
        private bool RetrieveAfterFCS()
        {
            //Retrieving normal states for Valeurs Courantes
            try
            {
                // parameterStopAttribute is null if PrepareBeforeFCS failed before assigning it.
                // The resulting exception is caught and returns false. The labels are blanked with
                // a single space.
                parameterStopAttribute.ChangeFrom(this, false);
                warningLabelAttribute = systemDevice.ExtraDataParametersManager.GetAttribute(WARNINGLABEL_PATH) as StringAttribute;
                warningLabelAttribute.ChangeFromString(this, " ");
                currentOperationLabelAttribute = systemDevice.ExtraDataParametersManager.GetAttribute(CURRENTOPERATION_LABEL) as StringAttribute;
                currentOperationLabelAttribute.ChangeFromString(this, " ");
            }
            catch
            {
                return false;
            }

            return true;
        }


        ///<summary>
        ///Preparing before starting FCS execution
        ///</summary>
        ///<returns>If the function succeeds, the return value is true</returns>
        private bool PrepareBeforeFCS()
        {
            //Displaying warning label about FCS if online
            try
            {
                // The warning label is shown only online; the current-operation label is set in
                // both modes.
                if (factorySettingsOnline.IsOnline())
                {
                    warningLabelAttribute = systemDevice.ExtraDataParametersManager.GetAttribute(WARNINGLABEL_PATH) as StringAttribute;
                    warningLabelAttribute.ChangeFromString(this, ATV32ExeFactorySettings.Properties.Resources.FCSWarningLabel);
                }

                currentOperationLabelAttribute = systemDevice.ExtraDataParametersManager.GetAttribute(CURRENTOPERATION_LABEL) as StringAttribute;
                currentOperationLabelAttribute.ChangeFromString(this, ATV32ExeFactorySettings.Properties.Resources.FCSCurrentOperationLabel);

                //Suspending operations
                string parameterToBeStopped = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#FCSStates|PRM#suspendDuringFCS|ATB#value";
                parameterStopAttribute = ((DeviceBrick)this.systemDevice).extraDataParametersManager.GetAttribute(parameterToBeStopped) as BooleanAttribute;
                // Suspends operations until RetrieveAfterFCS sets this back to false.
                parameterStopAttribute.ChangeFrom(this, true);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Execute the factory settings on line.
        /// </summary>
        /// <returns>The status of the operation, true when succeeded.</returns>
        private bool ExecuteFactorySettingsOnline()
        {
            bool bStatus = true;
            // Clears the error state of any previous run before the online step.
            m_ErrorMessage = ATV32ExeFactorySettings.Properties.Resources.ErrorNoError;
            messageType = DialogMessageType.MESSAGE_NO_ERROR;

            if (factorySettingsOnline.IsOnline())
            {
                // FRY is written to the drive before the factory-settings service runs. The write
                // result is not checked.
                WriteFRYParamOnline(FRYValue);

                CommunicationUtilities.FactorySettingsMode factorySettingsMode = factorySettingsOnline.GetFactorySettingsMode();

                switch (factorySettingsMode)
                {
                    case CommunicationUtilities.FactorySettingsMode.MBSFactorySettings:
                        object[] mbsParam2 = factorySettingsOnline.ExecuteFactorySettingsService(FactorySettingsOnline.FactorySettingsOnlineMode.eMBSParam2);
                        // Success requires a non-empty result whose first element is true. A first
                        // element that is not a bool throws InvalidCastException.
                        if (mbsParam2 == null || mbsParam2.Length == 0 || (bool)mbsParam2[0] == false)
                        {
                            m_ErrorMessage = ATV32ExeFactorySettings.Properties.Resources.ErrorOnlineFactorySettings;
                            messageType = DialogMessageType.MESSAGE_ERROR;
                            bStatus = false;
                        }
                        break;

                    case CommunicationUtilities.FactorySettingsMode.LocalFactorySettings:
                        object[] fieldbusFactorySettings = factorySettingsOnline.ExecuteFactorySettingsService(FactorySettingsOnline.FactorySettingsOnlineMode.eFieldbusCardParam);
                        if (fieldbusFactorySettings == null || fieldbusFactorySettings.Length == 0 || (bool)fieldbusFactorySettings[0] == false)
                        {
                            m_ErrorMessage = ATV32ExeFactorySettings.Properties.Resources.ErrorOnlineFactorySettings;
                            messageType = DialogMessageType.MESSAGE_ERROR;
                            bStatus = false;
                        }
                        break;

                    // A mode other than the two handled ones is reported as an online failure.
                    default:
                        m_ErrorMessage = ATV32ExeFactorySettings.Properties.Resources.ErrorOnlineFactorySettings;
                        messageType = DialogMessageType.MESSAGE_ERROR;
                        bStatus = false;
                        break;
                }
            }

            return bStatus;
        }

        /// <summary>
        /// Update some parameters values from the associated drive 
        /// </summary>
        /// <returns>If the function succeeds, the return value is true, false otherwise</returns>
        private bool UpdateInconsistentParameterValues()
        {
            confModeAttribute = pmBrick.GetModel(MODEL_ID).
                                        GetConfiguration("ConfModeInfo").
                                            GetParameter("CONFMODE").
                                                GetAttribute("Value");

            cnfsParam = pmBrick.GetModel(MODEL_ID).
                                GetConfiguration(CONFIGURATION_ID).
                                    GetParameter("CNFS");

            IList<IParameter> parameterList = pmBrick.GetModel(MODEL_ID). GetGroup(PARAMETER_VALUES_TO_UPDATE_FROM_DRIVE_GROUP).GetParameters();
            // Update all parameters
            return (bool)this.ReadNonConsecutiveParametersAndUpdateModel(parameterList, "UpdateInconsistantParameters")[0];

        }

        /// <summary>
        /// Used to read non consecutive parameters values (from drive).
        /// The parameters are split into packets
        /// in order to respect the limit of parameters number per request.
        /// </summary>
        /// <param name="paramsList">Non consecutive parameters list</param>
        /// <param name="actionId">Action id explaining the reason of the operation</param>
        /// <returns></returns>
        protected object[] ReadNonConsecutiveParametersAndUpdateModel(
            IList<IParameter> paramsList, string actionId)
        {
            // default as ok
            object[] result = new object[] { true };

            // Cleared on each call, so each parameter is written at most once per read-back.
            ChangedParameters.Clear();

            // Calculate the number of packet to send to get the parameters
            int nber = (paramsList.Count + READ_NON_CONSECUTIVE_NBER_PARAM_MAX - 1) / READ_NON_CONSECUTIVE_NBER_PARAM_MAX;

            // For each packet
            for (ushort iPacket = 0; iPacket < nber; iPacket++)
            {
                // Example: packet 2 starts at index 2 * 24 = 48.
                int parameterIdxOffset = iPacket * READ_NON_CONSECUTIVE_NBER_PARAM_MAX;

                ushort[] addressList = GetMbAddressesList(paramsList, parameterIdxOffset);

                // lock protocols manager
                if (protocolsManager.LockProtocol())
                {
                    // Reached only when the protocol lock was obtained, and the finally always
                    // releases it. A packet whose lock cannot be taken is skipped without changing
                    // the result.
                    try
                    {
                        // call the non consecutive read method
                        object[] resultData = protocolsManager.ExecuteCommunicationService("NonConsecutiveRead",
                            new object[] { (byte)ModbusMainCommands.eNonConsecutiveRead, // Command number
                                        (byte)0, //DR without Neuro
                                        actionId, // actionId
                                        addressList }); // mb adress

                        // A null response stops all remaining packets and reports false. A
                        // non-null response that is malformed or whose first element is false
                        // leaves the result true and moves on to the next packet.
                        if (resultData == null)
                        {
                            result = new object[] { false };
                            break;
                        }
                        else if (resultData != null && resultData.Length == 2 && ((bool)resultData[0]) == true)
                        {
                            int neuroIdx = 0;

                            // resultData[1] holds one status/data pair per requested address, in
                            // request order. So entry i maps back to paramsList[parameterIdxOffset
                            // + i], and neuroIdx always equals i.
                            object[] neuroStatusAndData = (object[])resultData[1];

                            for (int i = 0; i < addressList.Length; i++)
                            {
                                ParametersManager.Valorizations.Parameters.IParameter parameterChanged = paramsList[parameterIdxOffset + i];
                                object[] paramStatusAndData = (object[])neuroStatusAndData[neuroIdx];

                                // Each pair is [bool ok, ushort value]. A failed entry is skipped
                                // and leaves that parameter's model value unchanged.
                                if (paramStatusAndData != null && paramStatusAndData.Length == 2 && ((bool)paramStatusAndData[0]) == true)
                                {
                                    ushort value = (ushort)paramStatusAndData[1];

                                    ChangeParamValue(parameterChanged, value, systemDevice);
                                }
                                neuroIdx++;
                            }
                        }

                    }
                    finally
                    {
                        // release protocolManager
                        protocolsManager.ReleaseProtocolLock();
                    }

                }
            }

            return result;
        }

        /// <summary>
        /// Change the parameter value in the model,
        /// once per parameter and only when it is not being edited.
        /// </summary>
        /// <param name="paramToChange">the parameter to change</param>
        /// <param name="newValue">the new value for the parameter</param>
        /// <param name="changeOwner">The owner of this change.</param>
        private void ChangeParamValue(ParametersManager.Valorizations.Parameters.IParameter paramToChange, ushort newValue, DD.SysDev.Architecture.IDeviceBrick changeOwner)
        {
            // A parameter is recorded before the editing check. A parameter skipped because it was
            // being edited is therefore not retried later in the same read.
            if (ChangedParameters.Contains(paramToChange) == false)
            {
                ChangedParameters.Add(paramToChange);

                // If the change has is not authorized return
                if (paramToChange.GetAttribute("editing").AsBoolean())
                {
                    return;
                }
                paramToChange.GetAttribute("Value").ChangeFrom(changeOwner, newValue);
            }
        }

        /// <summary>
        /// Change motor param "value" attribute
        /// </summary>
        /// <param name="paramToChange">The parameter to change.</param>
        /// <param name="newValue">The new value for the parameter</param>
        /// <param name="changeOwner">The owner of this change.</param>
        private void ChangeMotorParamValue(ParametersManager.Valorizations.Parameters.IParameter paramToChange, ushort newValue, DD.SysDev.Architecture.IDeviceBrick changeOwner)
        {
        }

        /// <summary>
        /// Extract from a parameters list the meaningful modbus address
        /// to perform a nonConsecutive read command.
        /// </summary>
        /// <param name="paramsList"> All parameters list</param>
        /// <param name="parameterIdxOffset">array offset</param>
        /// <returns>Addresses list</returns>
        private ushort[] GetMbAddressesList(IList<IParameter> paramsList, int parameterIdxOffset)
        {
            int size;

            // Check the number of parameters to send
            if (paramsList.Count > parameterIdxOffset + READ_NON_CONSECUTIVE_NBER_PARAM_MAX)
            {
                size = READ_NON_CONSECUTIVE_NBER_PARAM_MAX;
            }
            else
            {
                size = paramsList.Count - parameterIdxOffset;
            }

            ushort[] addressList = new ushort[size];

            for (int i = 0; i < size; i++)
            {
                // Each parameter must carry an "mbAddress" attribute of type UInt16Attribute;
                // otherwise mbAddressAttribute is null and reading Value throws.
                UInt16Attribute mbAddressAttribute = paramsList[parameterIdxOffset + i].GetAttribute("mbAddress")
                                                                          as UInt16Attribute;

                addressList[i] = mbAddressAttribute.Value;
            }

            return addressList;
        }

        ///<summary>
        ///Check if ATV LogicProgram exist
        ///</summary>
        ///<returns>If ATV LogicProgram exist, the return value is true, else return false</returns>
        private bool CheckATVLogicProgramExists()
        {
            // An unregistered check service is treated as "no program".
            if (this.kernel.ServicesManager.SynchronousServiceRegistered("AtvLogicCheckIfProgramExistsService"))
            {
                // The service returns an object array whose first element is a bool.
                if ((bool)((object[])this.kernel.ServicesManager.ExecuteInternalService("AtvLogicCheckIfProgramExistsService", new object[] { null }))[0] == false)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        ///<summary>
        ///Warning user when reset factory settings command would be execute, yes clicked to continue, No clicked to cancel
        ///</summary>
        ///<returns>User selection Yes/No</returns>
        private DD.FM.MsgBt WarnOnResetATVLogicProgram()
        {
            MsgConf conf = new MsgConf();
            conf.title = ATV32ExeFactorySettings.Properties.Resources.FACTORY_SETTINGS_DIALOG_TITLE;
            conf.iconType = MsgIco.MSG_WARN;
            conf.buttonsList = MsgStyle.BT_YESNO;

            List<string> msgs = new List<string>();
            msgs.Add(ATV32ExeFactorySettings.Properties.Resources.WARN_ON_ATVLOGIC_PROGRAM_FOUND);

            // ExecuteFunction aborts the reset when this returns MSG_NO.
            return ((DeviceBrick)systemDevice).FunctionManager.DisplayMessageDialogBox(conf, msgs);
        }

        /// <summary>
        /// Execute the factory settings off line.
        /// </summary>
        /// <returns>The status of the operation, true when succeeded.</returns>
        private bool ExecuteFactorySettingsOffline()
        {
            bool bStatus = true;

            //Set FRY value 
            WriteFRYParamOffline(FRYValue);

            // Any other brick type makes the offline step fail. If consistency cannot be disabled,
            // only FRY has been written and the method still returns true.
            if (pmBrick is ATV32ParametersManagerBrick)
            {
                ATV32ParametersManagerBrick ps3Brick = pmBrick as ATV32ParametersManagerBrick;
                if (ps3Brick.DisableConsistency())
                {
                    try
                    {
                        // The customized path writes FCS and KEY, resets personalized parameters,
                        // resets the brick to factory settings, and removes the ATV Logic program
                        // when one was found earlier. A failed reset or removal returns false and
                        // skips the copies below. The finally still re-enables consistency.
                        if (CGTY_Attribute.AsString() == "CUS")
                        {
                            WriteFCSParamSCH(64);
                            
                            WriteKEYParamSCH();
                            ResetPersonalizedParameters();
                            // A failed reset keeps its error message.
                            if (ResetFactorySetting(ps3Brick) == false)
                            {
                                return false;
                            }
                            if (bATVLogicProgExists)
                            {
                                if ((bool)((object[])this.kernel.ServicesManager.ExecuteInternalService("AtvLogicRemoveAll", new object[] { null }))[0] == false)
                                {
                                    return false;
                                }
                            }
                        }
                        else if (CGTY_Attribute.AsString() == "OEM")
                        {
                            WriteFCSParamOEM(71);
                            ResetPersonalizedParameters();
                        }

                        /// Make copy from the local DM toward the HMI Device
                        /// To Finish the Reset
                        XMLFactorySettings.ApplyFactorySettings(systemDevice, XMLFactorySettings.FactorySettingsCopyMode.eFCSCopyFromFTPToHMI);
                        // The copies run for every CGTY value and must go in this order: local
                        // model to HMI device first, then HMI device to drive.
                        XMLFactorySettings.ApplyFactorySettings(systemDevice, XMLFactorySettings.FactorySettingsCopyMode.eFCSCopyFromHMIToDrive);

                        // Reached only when no exception was thrown. Any message set earlier in
                        // this method is replaced.
                        m_ErrorMessage = ATV32ExeFactorySettings.Properties.Resources.ErrorNoError;
                        bStatus = true;
                    }
                    finally
                    {
                        ps3Brick.EnableConsistency();
                    }
                }
            }
            else
                bStatus = false;

            return bStatus;

        }

        ///<summary>
        ///to Reset Factory Setting for RAM and ROM
        ///</summary>
        ///<returns>If the function succeeds, the return value is true</returns>
        private bool ResetFactorySetting(ATV32ParametersManagerBrick ps3Brick)
        {
            bool bStatus = true;

            try
            {
                ps3Brick.ResetToFactorySettings();
            }
            catch (System.Exception)
            {
                bStatus = false;
                m_ErrorMessage = ATV32ExeFactorySettings.Properties.Resources.ErrorZallanex;
                messageType = DialogMessageType.MESSAGE_ERROR;
            }
            return bStatus;
        }

        ///<summary>
        ///Reset customized Parameters to default values
        ///</summary>
        private void ResetPersonalizedParameters()
        {
            //Parameter that can contain personalized data
            string sPersonalParamGr = "PersonalizationParam";
            string sAirmParamGr = "ParamAddress";
            string sAkmlParamGr = "Multiplier";
            string sAkmtParamGr = "Divider";
            string sAkpfParamGr = "Offset";
            string sClabParamGr = "CustomizedPrmLabel";
            string sCuniParamGr = "CustomizedPrmUint";
            string sCunitParamGr = "UnitCfg";
            string sCustAttr = "Value";

            // Reads groups "PersonalizationParam0" to "PersonalizationParam14". In each, the
            // address, offset and unit configuration are set to 0, the multiplier and divider to
            // 1, and the label and unit text to empty.
            int iGroupsNumber = 15;

            IList<IGroup> groupsPersonalized = new List<IGroup>();
            // The local pmBrick hides the field of the same name.
            ParametersManagerBrick pmBrick = null;

            //Get Parameter Manager Brick
            pmBrick = this.kernel.ElementsProvider.GetElement<ParametersManagerBrick>(BRICK_PATH);

            if (pmBrick != null)
            {
                //Filling each concerned personalized group
                for (int index = 0; index < iGroupsNumber; index++)
                {
                    //Get model
                    IModel model = pmBrick.parameterManagerPort.GetModel(MODEL_ID);

                    //Get group
                    IGroup gr = model.GetGroup(sPersonalParamGr + index);

                    //Save group
                    groupsPersonalized.Add(gr);
                }

                for (int i = 0; i < iGroupsNumber; i++)
                {
                    groupsPersonalized[i].GetParameter(sAirmParamGr).GetAttribute(sCustAttr).ChangeFrom(this, 0);
                    groupsPersonalized[i].GetParameter(sClabParamGr).GetAttribute(sCustAttr).ChangeFrom(this, "");
                    groupsPersonalized[i].GetParameter(sCuniParamGr).GetAttribute(sCustAttr).ChangeFrom(this, "");
                    groupsPersonalized[i].GetParameter(sAkmtParamGr).GetAttribute(sCustAttr).ChangeFrom(this, 1);
                    groupsPersonalized[i].GetParameter(sAkmlParamGr).GetAttribute(sCustAttr).ChangeFrom(this, 1);
                    groupsPersonalized[i].GetParameter(sAkpfParamGr).GetAttribute(sCustAttr).ChangeFrom(this, 0);
                    groupsPersonalized[i].GetParameter(sCunitParamGr).GetAttribute(sCustAttr).ChangeFrom(this, 0);
                }
            }

        }

        /// <summary>
        /// Execute factory settings.
        /// </summary>
        /// <param name="param">The parameter.</param>
        private void ExecuteFactorySettings(object param)
        {
            // Show the Factory Setting Panel
            ATV32FactorySettingsMainPanel.ShowModal(this.kernel, m_FactorySettingsOption);
        }

        /// <summary>
        /// Show the ResultFromFactorySettings screen.
        /// </summary>
        private void ShowFactorySettingsResult()
        {
            // displaying factory setting error check that we are ONLINE or OFFLINE
            if (m_ErrorMessage == ATV32ExeFactorySettings.Properties.Resources.ErrorOnlineFactorySettings)
            {
                // The online failure gets its own error panel, shown only when functionManager
                // exists. All other outcomes use the result screen with messageType.
                if (functionManager != null)
                    functionManager.DisplayComplexDialogBoxNoBorder("ErrorMessageDisplayPanel", new object[] { "Error1029" });
            }
            else
            {
                //Display Result Finish Screen
                ResultFromFactorySettingsScreen.ShowModal(this.kernel, m_ErrorMessage, messageType);
            }
        }

        /// <summary>
        /// Retrieve safety messages to display
        /// </summary>
        private void RetrieveSafetyMessages()
        {
            try
            {
                IModel serviceProtocolModel = this.kernel.ElementsProvider.
                    GetElement<ParametersManagerBrick>(BRICK_PATH).GetModel(MODEL_ID);
                safetyMsgs.FillSafetyDictionaries(serviceProtocolModel);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Determinate according to the sectors selected in the CP what will be the factory settings impact
        ///     This value is written in the FactoryImpact FRY parameter. 
        /// </summary>
        /// <returns>FT impact value</returns>
        protected ushort FactoryImpact()
        {
            // Each selected sector sets one bit of the FRY value. Example: All parameters plus
            // Communication gives 0x01 | 0x10 = 0x11 (17). Drive configuration plus Display gives
            // 0x02 | 0x80 = 0x82 (130). Bits 0x04, 0x20 and 0x40 are never set. The largest
            // possible value is 0x9B (155).
            int result = 0x00;

            if (((m_FactorySettingsOption.CpConcernedParameters & Atv32FactorySettingOption.eConcernedParameters.cpAllParameters) ==
                   Atv32FactorySettingOption.eConcernedParameters.cpAllParameters))
            {
                result |= 0x01;
            }

            if ((m_FactorySettingsOption.CpConcernedParameters & Atv32FactorySettingOption.eConcernedParameters.cpDriveConf) ==
                   Atv32FactorySettingOption.eConcernedParameters.cpDriveConf)
            {
                result |= 0x02;
            }

            if ((m_FactorySettingsOption.CpConcernedParameters & Atv32FactorySettingOption.eConcernedParameters.cpMotorControl) ==
                       Atv32FactorySettingOption.eConcernedParameters.cpMotorControl)
            {
                result |= 0x08;
            }

            if ((m_FactorySettingsOption.CpConcernedParameters & Atv32FactorySettingOption.eConcernedParameters.cpCommunication) ==
                Atv32FactorySettingOption.eConcernedParameters.cpCommunication)
            {
                result |= 0x10;
            }

            if ((m_FactorySettingsOption.CpConcernedParameters & Atv32FactorySettingOption.eConcernedParameters.cpDisplayConf) ==
                Atv32FactorySettingOption.eConcernedParameters.cpDisplayConf)
            {
                result |= 0x80;
            }

            return (ushort)result;
        }


        /// <summary>
        /// WriteFRYParamOnline
        /// </summary>
        protected bool WriteFRYParamOnline(ushort FRYValue)
        {
            bool bStatus = true;

            //1-Write FRY parameter offline
            WriteFRYParamOffline(FRYValue);

            //2-Transfer from offline to online 
            ATV32FRYMask atv32FRYMask = new ATV32FRYMask((DeviceBrick)systemDevice);
            // The offline model value is written first, then transferred to the drive through
            // ATV32FRYMask.
            if (!atv32FRYMask.WriteFRYOnLine(FRYValue))
            {
                bStatus = false;
            }

            return bStatus;
        }


        /// <summary>
        /// WriteFRYParamOffline
        /// </summary>
        protected bool WriteFRYParamOffline(ushort FRYValue)
        {
            bool bStatus = true;

            ParametersManagerBrick ps3Brick = null;
            //Get Parameter Manager Brick
            ps3Brick = this.kernel.ElementsProvider.GetElement<ParametersManagerBrick>(BRICK_PATH);

            ParameterFRY = ps3Brick.parameterManagerPort.GetModel(MODEL_ID).
                                       GetConfiguration(CONFIGURATION_ID).
                                            GetParameter("FRY");

            // The value is written as a short. Every value FactoryImpact can return (at most 155)
            // fits without sign change.
            if (!ParameterFRY.GetAttribute(ATTRIBUTE_VALUE).ChangeFrom(this, (short)FRYValue))
            {
                bStatus = false;
            }

            return bStatus;
        }

        /// <summary>
        /// WriteFCSParam
        /// </summary>
        protected bool WriteFCSParamSCH(ushort FCSValue)
        {
            bool bStatus = true;

            ParametersManagerBrick ps3Brick = null;
            //Get Parameter Manager Brick
            ps3Brick = this.kernel.ElementsProvider.GetElement<ParametersManagerBrick>(BRICK_PATH);

            IAttribute attrValue = ps3Brick.parameterManagerPort.GetModel(MODEL_ID).
                                            GetConfiguration(CONFIGURATION_ID).
                                                GetParameter(FCS_PARAMETER_ID).
                                                    GetAttribute(ATTRIBUTE_VALUE);

            if (!attrValue.ChangeFrom(this, (short)FCSValue))
            {
                bStatus = false;
            }

            return bStatus;
        }

        /// <summary>
        /// WriteKEYParamSCH
        /// </summary>
        protected bool WriteKEYParamSCH()
        {
            bool bStatus = true;

            ParametersManagerBrick ps3Brick = null;
            //Get Parameter Manager Brick
            ps3Brick = this.kernel.ElementsProvider.GetElement<ParametersManagerBrick>(BRICK_PATH);

            IParameter TempParameter = ps3Brick.parameterManagerPort.GetModel(MODEL_ID).
                                                GetConfiguration(CONFIGURATION_ID).
                                                    GetParameter("KEY");

            // KEY is cleared only when FRYValue is exactly 0x01, i.e. All parameters is the only
            // selected sector.
            if (FRYValue == 0x01)
            {
                if (!TempParameter.GetAttribute(ATTRIBUTE_VALUE).ChangeFrom(this, 0))
                {
                    bStatus = false;
                }
            }
            return bStatus;
        }

        /// <summary>
        /// WriteLACParamToDefault
        /// </summary>
        protected bool WriteLACParamToDefault(ushort LACValue)
        {
            bool bStatus = true;
            ParametersManagerBrick ps3Brick = null;
            //Get Parameter Manager Brick
            ps3Brick = this.kernel.ElementsProvider.GetElement<ParametersManagerBrick>(BRICK_PATH);
            // A missing brick or parameter returns true without writing anything.
            if (ps3Brick != null)
            {
                IParameter Param;

                Param = ps3Brick.parameterManagerPort.GetModel(MODEL_ID).GetConfiguration(CONFIGURATION_ID).GetParameter("LAC");
                if (Param != null)
                {
                    if (!Param.GetAttribute(ATTRIBUTE_VALUE).ChangeFrom(this, (short)LACValue))
                    {
                        bStatus = false;
                    }
                }
            }
            return bStatus;
        }

        /// <summary>
        /// WriteFBCDParamToDefault
        /// </summary>
        protected bool WriteFBCDParamToDefault(ushort FBCDValue)
        {
            bool bStatus = true;
            ParametersManagerBrick ps3Brick = null;
            //Get Parameter Manager Brick
            ps3Brick = this.kernel.ElementsProvider.GetElement<ParametersManagerBrick>(BRICK_PATH);
            // A missing brick or parameter returns true without writing anything.
            if (ps3Brick != null)
            {
                IParameter Param = ps3Brick.parameterManagerPort.GetModel(MODEL_ID).
                                GetConfiguration(CONFIGURATION_ID).
                                    GetParameter("FBCD");

                if (Param != null)
                {
                    if (!Param.GetAttribute(ATTRIBUTE_VALUE).ChangeFrom(this, (short)FBCDValue))
                    {
                        bStatus = false;
                    }
                }
            }
            return bStatus;
        }
        /// <summary>
        /// Same write as WriteFCSParamSCH, used on the OEM path.
        /// </summary>
        protected bool WriteFCSParamOEM(ushort FCSValue)
        {
            bool bStatus = true;

            ParametersManagerBrick ps3Brick = null;
            //Get Parameter Manager Brick
            ps3Brick = this.kernel.ElementsProvider.GetElement<ParametersManagerBrick>(BRICK_PATH);

            IAttribute attrValue = ps3Brick.parameterManagerPort.GetModel(MODEL_ID).
                                        GetConfiguration(CONFIGURATION_ID).
                                            GetParameter(FCS_PARAMETER_ID).
                                                GetAttribute(ATTRIBUTE_VALUE);

            if (!attrValue.ChangeFrom(this, (short)FCSValue))
            {
                bStatus = false;
            }

            return bStatus;
        }
    }
}
