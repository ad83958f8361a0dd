/*
 * Sets up a new task item for one driver. During initialization it adds the driver name as a
 * binding keyword and returns the task model type name. Afterwards, a brand-new definition gets
 * its instrument name from the envoy's overriding type, empty configuration and device list, and
 * first-open state.
 */
using NationalInstruments.InstrumentFramework.Document.Resources;
using NationalInstruments.SourceModel.Envoys;
using System.Collections.Generic;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    public sealed class TaskInitializeEnvoy : EnvoyService, IInitializeEnvoy
    {
        private readonly string _driverName;

        public TaskInitializeEnvoy(string driverName)
        {
            _driverName = driverName;
        }

        public void InitializeProject()
        {
        }

        public Core.BindingKeyword InitializeItem(Envoy envoy, IList<Core.BindingKeyword> addKeywords, IList<Core.BindingKeyword> removeKeywords, bool newDefinition)
        {
            addKeywords.Add(_driverName);
            return "NationalInstruments.InstrumentFramework.Document.SourceModel.Task";
        }

        public void FinalizeInitialization(Envoy envoy, bool newDefinition)
        {
            if (newDefinition)
            {
                var taskDefinition = (TaskDefinition)envoy.ReferenceDefinition;
                taskDefinition.InstrumentName = envoy.OverridingModelDefinitionType.LocalName;
                taskDefinition.DriverName = _driverName;
                taskDefinition.Configuration = string.Empty;
                taskDefinition.DeviceList = string.Empty;
                taskDefinition.IsStopped = false;
                // FirstOpen set to true together with an empty Configuration makes TaskDocument
                // show the no-associated-driver message if the driver factory is missing.
                taskDefinition.FirstOpen = true;
            }
        }
    }
}
