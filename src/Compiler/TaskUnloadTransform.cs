/*
 * Builds the task-unload procedure, the counterpart of the deploy transform. It looks for the
 * driver factory export whose driver and instrument names match the task attributes on the
 * DfirRoot. If one matches, it places an undeploy call and then an unregister call into that
 * driver's native library on a new frame. Both calls receive one shared application reference and
 * one zero-terminated UTF-8 name constant, and an error wire chains undeploy into unregister.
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
    public class TaskUnloadTransform : IDfirTransform
    {

        /// <summary>
        /// Must be set through MEF before Execute runs; TaskMocPlugin does this with
        /// SatisfyImportsOnce.
        /// </summary>
        [ImportMany]
        public IEnumerable<Lazy<IDriverFactory, IDriverFactoryInformation>> DriverFactoryExports { get; set; }

        public void Execute(DfirRoot dfirRoot, CompileCancellationToken cancellation)
        {
            // The frame is created before the driver lookup, so an unmatched task still gets an
            // empty unload procedure.
            Frame frame = CodeProcedureFactory.CreateFrame(dfirRoot.BlockDiagram, Dfir.CodeProcedure.ProcedureTaskUnload);
            DfirTaskAttributes attributes = DfirTaskAttributes.GetTaskAttributes(dfirRoot);

            // Both names must match exactly and case-sensitively. The first matching export is
            // used, and no match gives null.
            Lazy<IDriverFactory, IDriverFactoryInformation> driverMatch = DriverFactoryExports.FirstOrDefault(e => e.Metadata.DriverName == attributes.DriverName && e.Metadata.InstrumentName == attributes.InstrumentName);

            // A null driver skips everything below, and only the matched export's Lazy value is
            // instantiated.
            IDriverDeployment driver = driverMatch?.Value.CreateDriverDeployment();

            if (driver != null)
            {
                // Uses the same native call settings as the deploy transform's builders: C calling
                // convention, C strings, no error checking and an Int32 return.
                NativeMethodTypeBuilder undeployTaskBuilder = new NativeMethodTypeBuilder(driver.DriverUndeployEntryPoint, driver.DriverLibraryPath)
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

                // The argument order follows these AddParameter calls: the handle, the
                // zero-terminated name buffer, then the Int32 condition.
                undeployTaskBuilder.AddParameter(NativeMethodParameterType.AdaptToTypeHandleByValue, "lvAppRef");
                undeployTaskBuilder.AddParameter(NativeMethodParameterType.MakeArrayDataPointer(NITypes.UInt8Array1D), "userVisibleName", NIParameterPassingRule.Read, NIParameterPassingRule.Unused);
                undeployTaskBuilder.AddParameter(NITypes.Int32, "deploymentCondition", NIParameterPassingRule.Read, NIParameterPassingRule.Unused);

                var undeployTaskType = undeployTaskBuilder.CreateType();
                var undeployTaskMethod = MethodCall.CreateWithErrorTerminals(frame.Diagram, undeployTaskType, ExtendedQualifiedNameHelper.CreateCompilableDefinitionName(undeployTaskType.GetExtendedQualifiedName()));

                // The handle terminal carries an " in" suffix, while the other terminals use the
                // bare parameter names.
                var lvAppRef = undeployTaskMethod.GetTerminal("lvAppRef in");
                var userVisibleName = undeployTaskMethod.GetTerminal("userVisibleName");
                var deploymentCondition = undeployTaskMethod.GetTerminal("deploymentCondition");

                var lvAppRefConstant = ThisApplicationReferenceConstantLegacyHelper.CreateThisApplicationReferenceGet(frame.Diagram);
                WiringHelpers.WireTogether(lvAppRefConstant, lvAppRef, frame.Diagram.SourceModelIds);

                string formattedTaskName = string.Empty;

                try
                {
                    // Uses the same FormatDriverTaskName call and NotImplementedException fallback
                    // as the deploy transform. For the same driver and attributes, both procedures
                    // therefore pass identical name bytes.
                    formattedTaskName = driver.FormatDriverTaskName(attributes.TaskName);
                }
                catch (NotImplementedException)
                {
                    formattedTaskName = attributes.TaskName;
                }

                // This one constant feeds the name input of both the undeploy call and the
                // unregister call.
                var userVisibleNameConstant = Constant.Create(frame.Diagram, ConvertString(formattedTaskName));
                WiringHelpers.WireTogether(userVisibleNameConstant.OutputTerminal, userVisibleName, frame.Diagram.SourceModelIds);

                // The condition is the integer value of DeploymentCondition.Always, the same value
                // the deploy call receives.
                WiringHelpers.WireTogether(Constant.Create(frame.Diagram, (int)DeploymentCondition.Always).OutputTerminal, deploymentCondition, frame.Diagram.SourceModelIds);

                NativeMethodTypeBuilder unregisterBuilder = new NativeMethodTypeBuilder(driver.DriverUnregisterEntryPoint, driver.DriverLibraryPath)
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

                // Unregister takes only the handle and the name; it has no condition parameter.
                unregisterBuilder.AddParameter(NativeMethodParameterType.AdaptToTypeHandleByValue, "lvAppRef");
                unregisterBuilder.AddParameter(NativeMethodParameterType.MakeArrayDataPointer(NITypes.UInt8Array1D), "userVisibleName", NIParameterPassingRule.Read, NIParameterPassingRule.Unused);

                var unregisterType = unregisterBuilder.CreateType();
                var unregisterMethod = MethodCall.CreateWithErrorTerminals(frame.Diagram, unregisterType, ExtendedQualifiedNameHelper.CreateCompilableDefinitionName(unregisterType.GetExtendedQualifiedName()));

                var lvAppRef_unreg = unregisterMethod.GetTerminal("lvAppRef in");
                var userVisibleName_unreg = unregisterMethod.GetTerminal("userVisibleName");

                WiringHelpers.WireTogether(lvAppRefConstant, lvAppRef_unreg, frame.Diagram.SourceModelIds);
                WiringHelpers.WireTogether(userVisibleNameConstant.OutputTerminal, userVisibleName_unreg, frame.Diagram.SourceModelIds);

                // The error wire gives unregister a data dependency on undeploy. Undeploy
                // therefore runs first, and its error state reaches unregister.
                WiringHelpers.WireTogether(undeployTaskMethod.ErrorOutTerminal, unregisterMethod.ErrorInTerminal, frame.Diagram.SourceModelIds);
            }
        }

        /// <summary>
        /// Same encoding as the deploy transform's helper: UTF-8 bytes with one trailing zero
        /// appended unless one is already there, so "" becomes a single zero byte.
        /// </summary>
        private byte[] ConvertString(string s)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(s);

            if (bytes.Length == 0 || bytes[bytes.Length - 1] != 0)
            {
                Array.Resize(ref bytes, bytes.Length + 1);
                bytes[bytes.Length - 1] = 0;
            }

            return bytes;
        }

    }
}
