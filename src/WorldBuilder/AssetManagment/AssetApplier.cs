/*
 * Applies an asset to an object that is already in the scene by passing the asset's id to the
 * matching data component on the target. Text assets differ: their loaded object is passed as the
 * text itself. It returns early when the asset cannot be applied or when its type has no apply
 * component type. Script assets are the one case that adds a component, of that returned type,
 * instead of configuring an existing one.
 */
using UnityEngine;
using WorldBuilder.Core.Components;
using System;

namespace WorldBuilder.AssetManagment {
    public static class AssetApplier {
        public static void ApplyAsset(Asset asset, GameObject target)
        {
            if (!asset.CanBeApplied())
                return;

            var assetType = asset.MetaData.AssetType;

            // Apart from the null check, only the Script branch uses this type; every other branch
            // looks up its own fixed component type on the target.
            Type componentType = AssetTypeSettings.GetApplyComponentType(assetType);
            if (componentType == null)
                return;

            if (assetType == AssetTypes.Material)
            {
                var renderer = target.GetComponent<VisualObjectData>();
                // When the target has no VisualObjectData, no material change is made.
                renderer?.ChangeMaterial(asset.MetaData.Id);
            }

            else if (assetType == AssetTypes.Image)
            {
                var screenData = target.GetComponent<ImageScreenData>();
                screenData?.SetImage(asset.MetaData.Id);
            }

            else if (assetType == AssetTypes.ImageCollection)
            {
                var screenData = target.GetComponent<ImageCollectionScreenData>();
                // Index 0 selects the first image of the collection.
                screenData?.ChangeImageCollectionAsset(asset.MetaData.Id, 0);
            }

            else if (assetType == AssetTypes.Font)
            {
                TextObjectData c = target.GetComponent<TextObjectData>();
                c.SetAsset(asset.MetaData.Id);
                c.SetDefaultAssetText();
            }
            else if (assetType == AssetTypes.Text)
            {
                TextObjectData c = target.GetComponent<TextObjectData>();
                // The Text asset's loaded object is used as the text content; `as string` yields
                // null if it is not a string.
                var id = (asset.GetObject() as string);
                c.SetText(id);
            }

            else if (assetType == AssetTypes.Audio)
            {
                target.GetComponent<AudioData>().SetAsset(asset.MetaData.Id);
            }
            else if (assetType == AssetTypes.Script)
            {
                target.AddComponent(componentType);
            }
            else if (assetType == AssetTypes.Video)
            {
                target.GetComponent<VideoScreenData>().SetAsset(asset.MetaData.Id);
            }
        }
    }
}
