// Stand-in for the installer host's feature data (Xeam.VisualInstaller.Data): the MSI features found by detection.
using System.Collections.ObjectModel;
using System.Linq;

namespace Xeam.VisualInstaller.Data
{
    /// <summary>
    /// One feature the user can select.
    /// </summary>
    public class FeatureItem
    {
        public FeatureItem(string title, bool isSelected)
        {
            Title = title;
            IsSelected = isSelected;
        }

        public string Title { get; }

        public bool IsSelected { get; set; }
    }

    /// <summary>
    /// The features shown by the feature selection tree.
    /// </summary>
    public class FeatureModel
    {
        public ObservableCollection<FeatureItem> Features { get; } = new ObservableCollection<FeatureItem>();

        /// <summary>
        /// The user's choice for the feature, or the fallback when it was not listed.
        /// </summary>
        public bool IsSelected(string featureId, bool fallback)
        {
            return Features.FirstOrDefault(f => f.Title == featureId)?.IsSelected ?? fallback;
        }
    }
}
