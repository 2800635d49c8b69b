using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Base for level scripts; subclasses override the virtual Awake, Start and Update and call the
/// base versions.
/// </summary>
public abstract class Level_Base : MonoBehaviour{

    #region Level -

    /// <summary>
    /// Before the scene start,
    /// this should used for preparing
    /// initalization of the level.
    /// </summary>
    public virtual void Awake() {
        //Restore Game Progress properties before level begin.
        if (GameProgress.Instance) {
            //Set variables
            Rigidbody robotHome = GameProgress.Instance.robotHomeRef.GetComponent<Rigidbody>();
            // The home robot's gravity is turned off before the level begins.
            robotHome.useGravity = false;

            //Disable save button from home
            GameObject saveGameButton = GameProgress.Instance.robotHomeRef.OnGetSaveRobotButton();
            // The save button is hidden in every level. Once any robot is saved, its collider is
            // disabled as well.
            if(saveGameButton != null) {
                saveGameButton.SetActive(false);

                //Save robot did saved and
                //The robot is no longer at home.
                if (GameProgress.Instance.didSaveRobot()) {
                    BoxCollider decisionBox = saveGameButton.GetComponent<BoxCollider>();
                    if (decisionBox != null) {
                        decisionBox.enabled = false;
                    }
                }
            }

            //First level info for intro if this is the
            //first time the game has been played.
            if(MenuController.Instance.currentLevelIndex == 0 && MenuController.Instance.currentZoneIndex == 0) {
                // The info object is destroyed only at level 0, zone 0 when robot (0,1) is not
                // saved.
                if (!GameProgress.Instance.didSaveRobot(0,1)) {
                    GameObject.Destroy(GameProgress.Instance.OnGetGameInfo);
                }
            }
        }

        //Background scale
        if(MenuController.Instance != null) {
            // Sky settings apply only when the menu, the settings and the background controller
            // all exist; otherwise the background is unchanged.
            SkySettings skySettings = MenuController.Instance.OnGetCurrentSkySettings();
            if(skySettings != null) {
                if(BackgroundController.Instance != null) {
                    BackgroundController.Instance.OnSetupBackgroundScale(
                        skySettings.skyLightColor,
                        skySettings.skyPointColor,
                        skySettings.skyAmbientColor
                    );

                    //Light intesity
                    BackgroundController.Instance.OnSetLightInfo(
                        skySettings.skyPointIntensity,
                        skySettings.skyAmbientIntensity
                    );
                }
            }
        }
    }

    /// <summary>
    /// When level scene has started.
    /// Level should be setup by now.
    /// </summary>
    public virtual void Start() {

    }

    /// <summary>
    /// The level code which should be updated every frame.
    /// </summary>
    public virtual void Update() {

    }

    #endregion // Level -
}
