/*
 * Shows two counts as text, the collection size and the number of items with updates, each time
 * Refresh is called; nothing changes them in between.
 */
using UnityEngine;
using UnityEngine.UI;

public class CollectionAndUpdateDisplay : MonoBehaviour
{
    public Text collectionCountText;
    public Text updateCountText;

    public void Refresh()
    {
        collectionCountText.text = CollectionManager.GetCollectionLength(CollectionViewController.SubCategory.MyCollections).ToString();
        updateCountText.text = CollectionManager.GetCollectionLength(CollectionViewController.SubCategory.UpdateOnly).ToString();
    }
}
