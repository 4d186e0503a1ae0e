/*
 * Exposes the concrete exposure-class settings of the beam model as bindable view-model
 * properties. Each getter reads straight from ModelService.BeamModel.ConcreteMaterial. Each setter
 * builds an updated concrete material and hands it to ModelService.RefreshModel rather than
 * storing the value locally. The ObservableAsProperty members are read-only outputs whose backing
 * is generated by ReactiveUI.Fody.
 */
using BeamEC2.Core.Eurocode.NationalAnnex;
using BeamEC2.Core.Material.Concrete.ExposureClass.Enums;
using BeamEC2.Utilities.Helpers;
using BeamEC2.Model.Service;
using ReactiveUI.Fody.Helpers;
using System.Collections.Generic;

namespace BeamEC2.WPF.ViewModels.Material
{
    public partial class ExposureClassViewModel : ViewModelBase
    {
        /// <summary>
        /// Uses the Swedish annex's own TableReference format for SwedishNationalAnnexEKS10. Any
        /// other annex gets "Name, table": an annex named "X" with table "D.1" gives "X, D.1".
        /// </summary>
        private static string TableHeader(INationalAnnex nationalAnnex, string table)
        {
            return nationalAnnex is SwedishNationalAnnexEKS10 sna
                ? sna.TableReference(table)
                : $"{nationalAnnex.Name}, {table}";
        }

        public ModelService ModelService { get; }
        [ObservableAsProperty] public List<OutputVariable>   ExposureClassOutputVariables { get; }
        /// <summary>
        /// Unlike its neighbours, this is a plain get-only property without the
        /// ObservableAsProperty attribute, and it may be null.
        /// </summary>
        public List<OutputVariable>? MinimumSpacingsOutputVariables { get; }
        [ObservableAsProperty] public string?                 TableD1_Header { get; }
        [ObservableAsProperty] public string?                 TableD2_Header { get; }
        [ObservableAsProperty] public string?                 TableD3_Header { get; }
        [ObservableAsProperty] public string?                 TableD1_Uri { get; }

        [ObservableAsProperty] public bool IsPCKlinkerVisible { get; }
        [ObservableAsProperty] public bool IsStructuralClassVisible { get; }
        [ObservableAsProperty] public bool IsSwedishNASelected { get; }

        public bool UseDifferentUpperAndLower
        {
            get => ModelService.BeamModel.ConcreteMaterial.ExposureClassInputParameters.UseDifferentUpperAndLower;
            set
            {
                // Copies the current input parameters with a record 'with' expression that changes
                // only this flag, then swaps the copy into a new material.
                var exClassInputParams = ModelService.BeamModel.ConcreteMaterial.ExposureClassInputParameters with
                {
                    UseDifferentUpperAndLower = value
                };
                var concreteMaterial = ModelService.BeamModel.ConcreteMaterial.UpdateWith(exposureClassInputParameters: exClassInputParams);
                ModelService.RefreshModel(concrete : concreteMaterial);
            }
        }

        public bool IsExposureClassEnforced
        {
            get => ModelService.BeamModel.ConcreteMaterial.IsExposureClassEnforced;
            set
            {
                var concreteMaterial = ModelService.BeamModel.ConcreteMaterial.WithExposureClassEnforced(value);
                ModelService.RefreshModel(concrete: concreteMaterial);
            }
        }

        public ConcreteExposureClass ExposureClass_UpperEdge
        {
            get => ModelService.BeamModel.ConcreteMaterial.ExposureClass_UpperEdge;
            set
            {
                // With the flag off, both edges receive the same value so they stay equal. With it
                // on, only the upper edge changes.
                var concreteMaterial = !UseDifferentUpperAndLower
                    ? ModelService.BeamModel.ConcreteMaterial.UpdateWith(exposureClass_UpperEdge: value, exposureClass_LowerEdge: value)
                    : ModelService.BeamModel.ConcreteMaterial.UpdateWith(exposureClass_UpperEdge: value);

                ModelService.RefreshModel(concrete : concreteMaterial);
            }
        }

        public ConcreteExposureClass ExposureClass_LowerEdge
        {
            get => ModelService.BeamModel.ConcreteMaterial.ExposureClass_LowerEdge;
            set
            {
                // The lower edge setter changes only the lower edge, whatever
                // UseDifferentUpperAndLower says.
                var concreteMaterial = ModelService.BeamModel.ConcreteMaterial.UpdateWith(
                    exposureClass_LowerEdge: value);
                ModelService.RefreshModel(concrete : concreteMaterial);
            }
        }
    }
}
