using System;
using Daltavio.Processes;
using UnityEngine;
using WorldBuilder.Publishing;

namespace WorldBuilder.Plugins
{
    /// <summary>A plugin that publishes exports to its kind of publishing target.</summary>
    public interface IPublishing
    {
        string PluginName { get; }
        Type PublishingTargetType { get; }
        Texture2D Icon { get; }
        bool IconIsColored { get; }

        void OpenCreatePublishingTarget();
        void OpenEditPublishingTarget(PublishingTarget publishingTarget);
        Process CreatePublishProcess(Export export, PublishingTarget publishingTarget);
    }
}
