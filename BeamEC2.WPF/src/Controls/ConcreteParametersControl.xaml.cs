/*
 * User control that exposes a concrete material and three enable flags as dependency properties,
 * so the markup hosting it can bind them. The three flags default to true and the material
 * defaults to null. The code-behind only loads the XAML and defines these properties.
 */
using System.Windows;
using System.Windows.Controls;
using BeamEC2.Core.Material.Concrete;

namespace BeamEC2.WPF.Controls
{
    /// <summary>
    /// Interaction logic for ConcreteParametersControl.xaml
    /// </summary>
    public partial class ConcreteParametersControl : UserControl
    {
        /// <summary>
        /// The registered names must match the wrapper property names, because XAML sets and binds
        /// values through the registered property and skips the wrappers.
        /// </summary>
        public static readonly DependencyProperty IsBarSpacingEnabledProperty =
            DependencyProperty.Register("IsBarSpacingEnabled", typeof(bool), typeof(ConcreteParametersControl),
                new PropertyMetadata(true));

        public static readonly DependencyProperty IsLayerSpacingEnabledProperty =
            DependencyProperty.Register("IsLayerSpacingEnabled", typeof(bool), typeof(ConcreteParametersControl),
                new PropertyMetadata(true));

        public static readonly DependencyProperty IsConcreteCoverEnabledProperty =
            DependencyProperty.Register("IsConcreteCoverEnabled", typeof(bool), typeof(ConcreteParametersControl),
                new PropertyMetadata(true));

        public static readonly DependencyProperty ConcreteMaterialProperty =
            DependencyProperty.Register("ConcreteMaterial", typeof(ConcreteMaterial), typeof(ConcreteParametersControl),
                new PropertyMetadata(null));

        public bool IsBarSpacingEnabled
        {
            get { return (bool)GetValue(IsBarSpacingEnabledProperty); }
            set { SetValue(IsBarSpacingEnabledProperty, value); }
        }

        public bool IsLayerSpacingEnabled
        {
            get { return (bool)GetValue(IsLayerSpacingEnabledProperty); }
            set { SetValue(IsLayerSpacingEnabledProperty, value); }
        }

        public bool IsConcreteCoverEnabled
        {
            get { return (bool)GetValue(IsConcreteCoverEnabledProperty); }
            set { SetValue(IsConcreteCoverEnabledProperty, value); }
        }

        /// <summary>
        /// Null by default, and the getter's cast passes null through, so anything reading it must
        /// allow for no material being set.
        /// </summary>
        public ConcreteMaterial ConcreteMaterial
        {
            get { return (ConcreteMaterial)GetValue(ConcreteMaterialProperty); }
            set { SetValue(ConcreteMaterialProperty, value); }
        }

        public ConcreteParametersControl()
        {
            InitializeComponent();
        }
    }
}
