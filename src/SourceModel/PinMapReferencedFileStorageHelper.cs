using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.Semiconductor.Specifications;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    internal sealed class PinMapReferencedFileStorageHelper : ReferencedFileStorageHelper<PinMapDefinition>
    {
        public PinMapReferencedFileStorageHelper(Envoy envoy)
            : base(envoy)
        {
        }

        private PinMap PinMap { get { return ((PinMapDefinition)Envoy.ReferenceDefinition).PinMap; } }

        protected override System.Threading.Tasks.Task<PinMapDefinition> ReadFromStreamAsync(Stream stream, EnvoyLoadOptions loadOptions)
        {
            Verifier.VerifyArgumentIsNotNull(stream, nameof(stream));

            // Load the pin map xml file
            PinMap pinMap = null;
            PinMapDefinition pinMapDefinition = null;

            try
            {
                // Loader exceptions that ExceptionHelper allows to be caught are logged as a load
                // failure with the file name and then rethrown unchanged.
                pinMap = new PinMapLoader().LoadPinMap(stream);

                // Create the pin map definition
                pinMapDefinition = PinMapDefinition.Create(ElementCreateInfo.ForNew);
                pinMapDefinition.PinMap = pinMap;
            }
            catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
            {
                FileLoadUsageEvent.LogLoadFailure(Host, LongPath.GetFileName(Envoy.GetFilePath()), e);
                throw;
            }

            // Usage data is logged only after a successful load, because the catch block always
            // rethrows.
            PinMapUsageEvent.LogPinMapLoadedData(Envoy, pinMap);
            return System.Threading.Tasks.Task.FromResult(pinMapDefinition);
        }

        protected override System.Threading.Tasks.Task WriteToStreamAsync(Stream stream, EnvoySaveOptions options)
        {
            Log.Assert(0, Envoy.IsNewAndUnsaved && PinMap == null, "Writing to stream should only be called on new/unsaved pin maps");
            // The stream always receives the empty template, so edits to PinMap are never written
            // through this helper.
            SaveEmptyPinMapToStream(stream);
            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// Writes UTF-8 without a byte order mark and throws on invalid characters; leaveOpen keeps
        /// the caller's stream usable after the writer is disposed.
        /// </summary>
        internal void SaveEmptyPinMapToStream(Stream stream)
        {
            // when a new pin map is created, the file is empty
            // hence the file is saved with default value populated
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false, true), 1024, leaveOpen: true))
            {
                writer.WriteLine(@"<?xml version=""1.0"" encoding=""utf-8""?>");
                writer.WriteLine(@"<PinMap xmlns=""http://www.ni.com/TestStand/SemiconductorModule/PinMap.xsd"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" schemaVersion=""1.4"">");
                writer.WriteLine("\t<Instruments></Instruments>");
                writer.WriteLine("\t<Pins></Pins>");
                writer.WriteLine("\t<PinGroups></PinGroups>");
                // The template always declares one site, numbered 0, so a new pin map starts with
                // a single site.
                writer.WriteLine("\t<Sites><Site siteNumber=\"0\" /></Sites>");
                writer.WriteLine("\t<Connections></Connections>");
                writer.WriteLine(@"</PinMap>");
            }
        }

        protected override Stream SaveFileDataToStream(PinMapDefinition data)
        {
            // The method SaveFileDataToStream and WriteToStreamAsync are basically doing the same thing when saving the file.
            // To avoid duplication, the base implementation will always call WriteToStreamAsync.
            // Hence SaveFileDataToStream is implemented to avoid accidental code path triggering.
            throw new NotSupportedException("Pinmap cannot be saved to stream.");
        }
    }
}
