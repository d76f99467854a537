/*
 * On first enable, builds a grid with one flag button per ISO code that has a loadable texture.
 * Clicking a button stores the country in user preferences and dispatches COUNTRY_CHANGED with the
 * code.
 */
using UnityEngine;
using System.Collections.Generic;

public class FlagsList : MonoBehaviour {
    public struct Events {
        public const string COUNTRY_CHANGED = "FlagsList.COUNTRY_CHANGED";
    }
    
    [SerializeField]
    private GameObject _FlagButton;
    
    private bool _gridCreated;
    
    private void CreateFlagsGrid() {
        if ( this._gridCreated ) {
            return;
        }
        
        List<string> codes = CountryCodesAndLanguages.ISOCodes;
        int len = codes.Count;
        GameObject flagBtn = null;
        for ( int i = 0; i < len; i++ ) {
            string currCode = codes[i];
            // A new child is created only after the previous one was used, so a button whose code
            // failed is reused for the next code.
            if ( flagBtn == null ) {
                flagBtn = NGUITools.AddChild( this.gameObject, this._FlagButton );
            }
            
            bool success = flagBtn.GetComponent<FlagTexture>().SetFlagByISOCode( currCode );
            
            if ( !success ) {
                continue;
            }
            
            flagBtn.name = currCode;
            // currCode is declared inside the loop, so each handler captures its own code.
            flagBtn.GetComponent<UIButtonDelegate>().onClickHandler = () => {
                UserPreferences.UserCountry = currCode;
                Evt<string>.Dispatch( FlagsList.Events.COUNTRY_CHANGED, currCode );
            };
            
            flagBtn = null;
        }
        
        // Lays out the added children, then requests one more reposition.
        UIGrid grid = this.GetComponent<UIGrid>();
        grid.Reposition();
        grid.repositionNow = true;
        
        // Set once the grid is built, so re-enabling does not add duplicate buttons.
        this._gridCreated = true;
    }
    
    public void OnEnable() {
        this.CreateFlagsGrid();
    }
}
