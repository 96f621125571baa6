/*
 * An observable list of thumbnail models, so bound views hear of additions and removals.
 */
using System.Collections.ObjectModel;

namespace ThrumbsViewer
{
    public class ThrumbViewModelCollection : ObservableCollection<ThrumbViewModel>
    {
    }
}
