using UnityEngine;
using UnityEngine.UI;

public class CollectionAndUpdateDisplay : MonoBehaviour
{
    public Text collectionCountText;
    public Text updateCountText;

    public void Refresh()
    {
        if (collectionCountText != null)
        {
            collectionCountText.text = CollectionManager.GetCollectionLength(CollectionViewController.SubCategory.MyCollections).ToString();
        }
        if (updateCountText != null)
        {
            updateCountText.text = CollectionManager.GetCollectionLength(CollectionViewController.SubCategory.UpdateOnly).ToString();
        }
    }
}
