/*
 * Scene component that only holds a PictureComposerData asset reference.
 */
using UnityEngine;

public class PictureMockupController:MonoBehaviour
{
    public PictureComposerData EditedData;
}
