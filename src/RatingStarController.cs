/*
 * Gives each star in the row its array index, and on a click records that index as the rating and
 * lights that star and every star before it.
 */
using UnityEngine;

public class RatingStarController : MonoBehaviour
{
    [SerializeField]
    private RatingStar[] _stars;

    public int CurrentRating;

    public void Init()
    {
        for (int i = 0; i < _stars.Length; i++)
        {
            _stars[i].Init(this, i);
        }
    }

    public void OnStarClicked(int index)
    {        
        // The rating is zero-based: clicking the third star stores 2 and activates stars 0 to 2,
        // because Init gave each star its array position as its index.
        CurrentRating = index;

        foreach (RatingStar star in _stars)
        {
            if (star.Index <= index)
            {
                star.Activate();
            }
            else
            {
                star.DeActivate();
            }
        }
    }
}
