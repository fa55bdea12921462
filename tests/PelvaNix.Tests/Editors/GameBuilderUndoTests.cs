using System;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Editor2;
using PelvaNix.Bloxels.EditorTools;
using PelvaNix.Bloxels.Gameplay;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Variables;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static PelvaNix.Tests.SceneKit;
using BloxelsUtilities = PelvaNix.Bloxels.DataStructures.Utilities;

namespace PelvaNix.Tests.Editors
{
    /// <summary>
    /// The game builder's block painting as its prefab would hold it, built in code: the
    /// controller with its camera, tile loader, minimap and the undo/redo secondary tools.
    /// </summary>
    public sealed class GameBuilderUndoTests : IDisposable
    {
        public GameBuilderUndoTests()
        {
            Engine.Reset();
        }

        public void Dispose()
        {
            Engine.Reset();
        }

        private static SpriteCache MapSpriteCache()
        {
            var cache = ScriptableObject.CreateInstance<SpriteCache>();
            Engine.SetField(cache, "_spriteSize", new IntPoint2D(169, 169));
            Engine.SetField(cache, "_padding", new IntPoint2D(0, 0));
            Engine.SetField(cache, "_textureFormat", TextureFormat.Alpha8);
            Engine.SetField(cache, "_span", 1);
            Engine.SetField(cache, "_pixelsPerUnit", 1);
            return cache;
        }

        private sealed class Builder
        {
            public GameEditorController editor;
            public Camera camera;
            public Game game;
            public SecondaryToolClickSingleUse undo;
            public SecondaryToolClickSingleUse redo;
        }

        private static Builder Build()
        {
            new GameObject("Managers").AddComponent<SpriteCacheUpdater>();
            var mapBuffer = ScriptableObject.CreateInstance<ByteArray>();
            mapBuffer.Value = new byte[169 * 169];
            var sprites = ScriptableObject.CreateInstance<SpriteProvider>();
            Engine.SetField(sprites, "_backgroundRawDataBuffer", mapBuffer);
            Engine.SetField(sprites, "_backgroundSpritePool", MapSpriteCache());
            Resources.Register("ScriptableObjects/SpriteProvider", sprites);
            Resources.Register("ScriptableObjects/EditorState", ScriptableObject.CreateInstance<EditorState>());

            var tilePrefab = Engine.CreatePrefab("EditorTile");
            var configOptions = ScriptableObject.CreateInstance<GameToolConfigOptions>();
            var tilePrefabs = new GameToolConfigOptions.BlockColorToGameObjectDictionary();
            foreach (BlockColor color in Enum.GetValues(typeof(BlockColor))) tilePrefabs[color] = tilePrefab;
            Engine.SetField(configOptions, "_editorTilePrefabs", tilePrefabs);
            // Unity enables an asset after its serialized fields are read; here they are set after.
            typeof(GameToolConfigOptions).GetMethod("OnEnable", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(configOptions, null);

            var cameraObject = new GameObject("Camera");
            var camera = cameraObject.AddComponent<Camera>();
            camera.orthographic = true;
            camera.orthographicSize = 6.5f;
            cameraObject.transform.localPosition = new Vector3(20f, 30f, -10f);

            var loaderObject = new GameObject("TileLoader");
            loaderObject.SetActive(false);
            var wrapper = new GameObject("Wrapper");
            wrapper.transform.SetParent(loaderObject.transform, false);
            var tileLoader = Add<GameEditorTileLoader>(loaderObject,
                ("loadingTargetTransform", cameraObject.transform), ("tileWrapper", wrapper.transform), ("_configOptions", configOptions));
            loaderObject.SetActive(true);

            var minimapObject = new GameObject("Minimap");
            var minimap = Add<Minimap>(minimapObject, ("_map", minimapObject.AddComponent<Image>()));

            var game = new Game(BloxelsUtilities.CreateBlankCharacter(), BloxelsUtilities.CreateSolidBackground(0, 0));
            game.playerStartCoordinate = new IntPoint2D(4, 4);

            var toolObject = new GameObject("GreenTool");
            toolObject.SetActive(false);
            var greenTool = Add<GameBlockColorTool>(toolObject, ("_displayImage", toolObject.AddComponent<Image>()));

            var editorObject = new GameObject("GameBuilder");
            var editor = Add<GameEditorController>(editorObject, ("_camera", camera), ("_tileLoader", tileLoader), ("_miniMap", minimap));
            greenTool.Initialize(editor, new GameBlockColorTool.Config { blockColor = BlockColor.Green, configType = ConfigData.Type.None });

            var state = GameEditorController.State.CreateDefault();
            state.game = game;
            state.activeColorTool = greenTool;
            state.interactionType = GameEditorController.InteractionType.BlockColor;
            Engine.SetField(editor, "_state", state);

            var undo = Add<SecondaryToolClickSingleUse>(new GameObject("Undo"), ("_type", SecondaryTool.SingleUseType.Undo));
            var redo = Add<SecondaryToolClickSingleUse>(new GameObject("Redo"), ("_type", SecondaryTool.SingleUseType.Redo));
            undo.Initialize(editor);
            redo.Initialize(editor);

            return new Builder { editor = editor, camera = camera, game = game, undo = undo, redo = redo };
        }

        private static PointerEventData PointerAt(Camera camera, int x, int y)
        {
            Vector3 screen = camera.WorldToScreenPoint(new Vector3(x + 0.5f, y + 0.5f, 0f));
            return new PointerEventData(null) { position = new Vector2(screen.x, screen.y) };
        }

        private static bool IsGreen(Game game, int x, int y)
        {
            return game.Blocks.TryGetValue(new IntPoint2D(x, y), out Block block) && block.blockColor == (byte)BlockColor.Green;
        }

        [Fact]
        public void EachPaintStrokeIsCommittedAtPointerUpAsOneUndoStep()
        {
            var builder = Build();
            var editor = builder.editor;

            editor.NotifyPointerDown(PointerAt(builder.camera, 20, 30));
            editor.NotifyHold(PointerAt(builder.camera, 21, 30));
            editor.NotifyPointerUp(PointerAt(builder.camera, 21, 30));

            editor.NotifyPointerDown(PointerAt(builder.camera, 22, 31));
            editor.NotifyPointerUp(PointerAt(builder.camera, 22, 31));

            Assert.True(IsGreen(builder.game, 20, 30) && IsGreen(builder.game, 21, 30) && IsGreen(builder.game, 22, 31));

            builder.undo.OnPointerClick(null);
            Assert.False(IsGreen(builder.game, 22, 31));
            Assert.True(IsGreen(builder.game, 20, 30) && IsGreen(builder.game, 21, 30));

            builder.undo.OnPointerClick(null);
            Assert.Empty(builder.game.Blocks);

            builder.redo.OnPointerClick(null);
            Assert.True(IsGreen(builder.game, 20, 30) && IsGreen(builder.game, 21, 30));
            Assert.False(IsGreen(builder.game, 22, 31));
        }
    }
}
