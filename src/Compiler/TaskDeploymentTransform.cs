/*
 * Builds the task-deploy procedure of a compiled task. It looks for the driver factory export
 * whose driver and instrument names match the task attributes stored on the DfirRoot. If one
 * matches, it places two native calls into that driver's library on a new frame: the first
 * registers the task under its formatted name, and the second deploys it with its formatted
 * configuration. Both calls share one application-reference node and one name constant, and an
 * error wire chains the register call into the deploy call. ConvertString turns each string into a
 * zero-terminated UTF-8 byte array for the byte-array parameters.
 */
using NationalInstruments.Compiler;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;
using NationalInstruments.NativeTarget.VI.Dfir;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace NationalInstruments.InstrumentFramework.Document.Compiler
{
    public class TaskDeploymentTransform : IDfirTransform
    {
        /// <summary>
        /// Filled by MEF composition. TaskMocPlugin calls SatisfyImportsOnce on each new instance
        /// before the transform runs, and Execute depends on this being set.
        /// </summary>
        [ImportMany]
        public IEnumerable<Lazy<IDriverFactory, IDriverFactoryInformation>> DriverFactoryExports { get; set; }

        public void Execute(DfirRoot dfirRoot, CompileCancellationToken cancellation)
        {
            // The frame is created before any driver lookup, so a task with no matching driver
            // still gets an empty deploy procedure.
            Frame frame = CodeProcedureFactory.CreateFrame(dfirRoot.BlockDiagram, Dfir.CodeProcedure.ProcedureTaskDeploy);
            DfirTaskAttributes attributes = DfirTaskAttributes.GetTaskAttributes(dfirRoot);

            // Both DriverName and InstrumentName must be equal by ordinal string comparison. When
            // several exports match, the first in enumeration order wins; when none matches, the
            // result is null.
            Lazy<IDriverFactory, IDriverFactoryInformation> driverMatch =  DriverFactoryExports.FirstOrDefault(e => e.Metadata.DriverName == attributes.DriverName && e.Metadata.InstrumentName == attributes.InstrumentName);

            // The null-conditional leaves driver null when nothing matched, which skips all
            // diagram generation below. Only the matching export's Lazy value is instantiated.
            IDriverDeployment driver = driverMatch?.Value.CreateDriverDeployment();

            if (driver != null)
            {
                // Describes the native register entry point in the driver library: C calling
                // convention, no error checking on the call, C strings and an Int32 return value.
                // The deploy builder below repeats these settings.
                NativeMethodTypeBuilder registerBuilder = new NativeMethodTypeBuilder(driver.DriverRegisterEntryPoint, driver.DriverLibraryPath)
                {
                    NativeCallingConvention = CallingConvention.Cdecl,
                    SpecifyPathOnDiagram = false,
                    ThreadingRestriction = NativeMethodThreadingRestriction.Unispecified,
                    ReserveCallbackMethodName = string.Empty,
                    UnreserveCallbackMethodName = string.Empty,
                    AbortCallbackMethodName = string.Empty,
                    ErrorCheckingLevel = NativeMethodErrorCheckingLevel.NoErrorChecking,
                    StringEncoding = NativeMethodStringEncoding.CString,
                    ReturnType = NITypes.Int32
                };

                // The order of these calls is the native argument order: the handle, then four
                // zero-terminated byte buffers that are read and not written back.
                registerBuilder.AddParameter(NativeMethodParameterType.AdaptToTypeHandleByValue, "lvAppRef");
                registerBuilder.AddParameter(NativeMethodParameterType.MakeArrayDataPointer(NITypes.UInt8Array1D), "userVisibleName", NIParameterPassingRule.Read, NIParameterPassingRule.Unused);
                registerBuilder.AddParameter(NativeMethodParameterType.MakeArrayDataPointer(NITypes.UInt8Array1D), "compiledName", NIParameterPassingRule.Read, NIParameterPassingRule.Unused);
                registerBuilder.AddParameter(NativeMethodParameterType.MakeArrayDataPointer(NITypes.UInt8Array1D), "displayJson", NIParameterPassingRule.Read, NIParameterPassingRule.Unused);
                registerBuilder.AddParameter(NativeMethodParameterType.MakeArrayDataPointer(NITypes.UInt8Array1D), "filterJson", NIParameterPassingRule.Read, NIParameterPassingRule.Unused);

                var registerType = registerBuilder.CreateType();
                var registerMethod = MethodCall.CreateWithErrorTerminals(frame.Diagram, registerType, ExtendedQualifiedNameHelper.CreateCompilableDefinitionName(registerType.GetExtendedQualifiedName()));

                // The handle parameter's terminal is fetched as "lvAppRef in", while the buffer
                // terminals use the bare names given to AddParameter.
                var lvAppRef = registerMethod.GetTerminal("lvAppRef in");
                var userVisibleName = registerMethod.GetTerminal("userVisibleName");
                var compiledName = registerMethod.GetTerminal("compiledName");
                var displayJson = registerMethod.GetTerminal("displayJson");
                var filterJson = registerMethod.GetTerminal("filterJson");

                // This single application-reference node is also wired into the deploy call
                // further down.
                var lvAppRefConstant = ThisApplicationReferenceConstantLegacyHelper.CreateThisApplicationReferenceGet(frame.Diagram);
                WiringHelpers.WireTogether(lvAppRefConstant, lvAppRef, frame.Diagram.SourceModelIds);

                string formattedTaskName = string.Empty;

                // Only NotImplementedException falls back to the raw task name; any other
                // exception from the driver escapes Execute.
                try
                {
                    formattedTaskName = driver.FormatDriverTaskName(attributes.TaskName);
                }
                catch (NotImplementedException)
                {
                    formattedTaskName = attributes.TaskName;
                }

                // This one constant feeds the register call's userVisibleName and displayJson, and
                // also the deploy call's userVisibleName, so all three receive identical bytes.
                var userVisibleNameConstant = Constant.Create(frame.Diagram, ConvertString(formattedTaskName));
                WiringHelpers.WireTogether(userVisibleNameConstant.OutputTerminal, userVisibleName, frame.Diagram.SourceModelIds);

                // compiledName and filterJson each receive a lone zero byte, because ConvertString
                // of an empty string returns a one-byte array.
                var compiledNameConstant = Constant.Create(frame.Diagram, ConvertString(string.Empty));
                WiringHelpers.WireTogether(compiledNameConstant.OutputTerminal, compiledName, frame.Diagram.SourceModelIds);

                WiringHelpers.WireTogether(userVisibleNameConstant.OutputTerminal, displayJson, frame.Diagram.SourceModelIds);

                var filterJsonConstant = Constant.Create(frame.Diagram, ConvertString(string.Empty));
                WiringHelpers.WireTogether(filterJsonConstant.OutputTerminal, filterJson, frame.Diagram.SourceModelIds);

                NativeMethodTypeBuilder deployTaskBuilder = new NativeMethodTypeBuilder(driver.DriverDeployEntryPoint, driver.DriverLibraryPath)
                {
                    NativeCallingConvention = CallingConvention.Cdecl,
                    SpecifyPathOnDiagram = false,
                    ThreadingRestriction = NativeMethodThreadingRestriction.Unispecified,
                    ReserveCallbackMethodName = string.Empty,
                    UnreserveCallbackMethodName = string.Empty,
                    AbortCallbackMethodName = string.Empty,
                    ErrorCheckingLevel = NativeMethodErrorCheckingLevel.NoErrorChecking,
                    StringEncoding = NativeMethodStringEncoding.CString,
                    ReturnType = NITypes.Int32
                };

                deployTaskBuilder.AddParameter(NativeMethodParameterType.AdaptToTypeHandleByValue, "lvAppRef");
                deployTaskBuilder.AddParameter(NativeMethodParameterType.MakeArrayDataPointer(NITypes.UInt8Array1D), "userVisibleName", NIParameterPassingRule.Read, NIParameterPassingRule.Unused);
                deployTaskBuilder.AddParameter(NITypes.Int32, "driverConfigurationFormat", NIParameterPassingRule.Read, NIParameterPassingRule.Unused);
                deployTaskBuilder.AddParameter(NativeMethodParameterType.MakeArrayDataPointer(NITypes.UInt8Array1D), "driverConfiguration", NIParameterPassingRule.Read, NIParameterPassingRule.Unused);
                deployTaskBuilder.AddParameter(NativeMethodParameterType.MakeArrayDataPointer(NITypes.UInt8Array1D), "contextJson", NIParameterPassingRule.Read, NIParameterPassingRule.Unused);
                deployTaskBuilder.AddParameter(NITypes.Int32, "deploymentCondition", NIParameterPassingRule.Read, NIParameterPassingRule.Unused);

                var deployTaskType = deployTaskBuilder.CreateType();
                var deployTaskMethod = MethodCall.CreateWithErrorTerminals(frame.Diagram, deployTaskType, ExtendedQualifiedNameHelper.CreateCompilableDefinitionName(deployTaskType.GetExtendedQualifiedName()));

                Terminal lvAppRef_deploy = deployTaskMethod.GetTerminal("lvAppRef in");
                Terminal userVisibleName_deploy = deployTaskMethod.GetTerminal("userVisibleName");
                Terminal driverConfigurationFormat = deployTaskMethod.GetTerminal("driverConfigurationFormat");
                Terminal driverConfiguration = deployTaskMethod.GetTerminal("driverConfiguration");
                Terminal contextJson = deployTaskMethod.GetTerminal("contextJson");
                Terminal deploymentCondition = deployTaskMethod.GetTerminal("deploymentCondition");

                WiringHelpers.WireTogether(lvAppRefConstant, lvAppRef_deploy, frame.Diagram.SourceModelIds);
                WiringHelpers.WireTogether(userVisibleNameConstant.OutputTerminal, userVisibleName_deploy, frame.Diagram.SourceModelIds);
                WiringHelpers.WireTogether(Constant.Create(frame.Diagram, 2).OutputTerminal, driverConfigurationFormat, frame.Diagram.SourceModelIds);


                string formattedConfig = string.Empty;

                try
                {
                    // The configuration is formatted together with the already formatted task
                    // name. NotImplementedException again falls back to the raw configuration
                    // text, and other exceptions propagate.
                    formattedConfig = driver.FormatDriverConfigurationString(attributes.TaskConfiguration, formattedTaskName);
                }
                catch (NotImplementedException)
                {
                    formattedConfig = attributes.TaskConfiguration;
                }

                WiringHelpers.WireTogether(Constant.Create(frame.Diagram, ConvertString(formattedConfig)).OutputTerminal, driverConfiguration, frame.Diagram.SourceModelIds);

                // contextJson gets an empty zero-terminated buffer, and deploymentCondition gets
                // the integer value of DeploymentCondition.Always to match its Int32 parameter.
                WiringHelpers.WireTogether(Constant.Create(frame.Diagram, ConvertString(string.Empty)).OutputTerminal, contextJson, frame.Diagram.SourceModelIds);
                WiringHelpers.WireTogether(Constant.Create(frame.Diagram, (int)DeploymentCondition.Always).OutputTerminal, deploymentCondition, frame.Diagram.SourceModelIds);

                // Wiring register's error output into deploy's error input gives the deploy call a
                // data dependency on the register call. Register therefore runs first, and its
                // error state flows into deploy.
                WiringHelpers.WireTogether(registerMethod.ErrorOutTerminal, deployTaskMethod.ErrorInTerminal, frame.Diagram.SourceModelIds);
            }
        }

        /// <summary>
        /// Encodes s as UTF-8 and makes sure the array ends in a zero byte. For example, "ab"
        /// becomes 61 62 00 and "" becomes a single 00. A string already ending in a NUL character
        /// is returned without being extended, and a null string makes GetBytes throw.
        /// </summary>
        private byte[] ConvertString(string s)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(s);

            // Testing Length first keeps the index expression from reading bytes[-1] on an empty
            // array.
            if (bytes.Length == 0 || bytes[bytes.Length - 1] != 0)
            {
                Array.Resize(ref bytes, bytes.Length + 1);
                bytes[bytes.Length - 1] = 0;
            }

            return bytes;
        }

    }
}
