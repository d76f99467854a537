/*
 * A UITexture that shows a flag image loaded from Resources by ISO code, using FLAGS_PATH as the
 * folder.
 */
using UnityEngine;
using System.IO;

public class FlagTexture : UITexture {
    public static readonly string FLAGS_PATH = "Textures" + "/" +
                                                            "Flags" + "/";
    
    /// <summary>
    /// Loads for example "Textures/Flags/FR" for "FR". Returns whether a texture was found, so
    /// missing codes can be skipped.
    /// </summary>
    public bool SetFlagByISOCode( string isoCode ) {
        mainTexture = Resources.Load<Texture2D>( FLAGS_PATH + isoCode );
        return ( mainTexture != null );
    }
    
    public void SetFlagByCurrentCountry() {
        this.SetFlagByISOCode( UserPreferences.UserCountry );
    }
    
    /// <summary>
    /// Tries up to five random codes. If all of them fail, mainTexture is left null.
    /// </summary>
    public void SetRandomFlag() {
        int safeTriesCount = 5;
        for ( int i = 0; i < safeTriesCount; i++ ) {
            mainTexture =
                Resources.Load<Texture2D>( FLAGS_PATH + CountryCodesAndLanguages.GetRandomCountryISOCode() );
            if ( mainTexture != null ) {
                break;
            }
        }
    }
}
