/*
 * Holds a serializable badge record with class code, title and description, and takes its file
 * name from the sprite's name at construction.
 */
using System;
using UnityEngine;

namespace PelvaNix.Bloxels.EduWebservice
{
    [Serializable]
    public class Badge : ServerModel
    {
        public string classCode;
        public string title;
        public string description;
        public string fileName;
        public Sprite sprite;

        public Badge(Sprite sprite)
        {
            fileName = sprite.name;
            this.sprite = sprite;
        }
    }
}
