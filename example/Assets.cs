// The host's assets: the skin database, tiles and prefabs that the scenes hand to the components,
// with blank placeholder art. They are made once and outlive scene loads, as assets do.
using System.Collections.Generic;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using static Example.SceneBuilder;

namespace Example
{
    /// <summary>
    /// Builds each asset the first time it is read and keeps it in a static field, so every scene
    /// that asks for it gets the same object. Nothing here is ever rebuilt or cleared.
    /// </summary>
    public static class Assets
    {
        private static SkinDatabase skins;
        private static SkinShopItemUI skinItem;
        private static Tile blockTile;
        private static Tile spikeTile;
        private static CannonProjectile2D projectile;
        private static NetworkCannonProjectile2D networkProjectile;
        private static GameObject networkPlayer;
        private static GameObject networkPlayerWithSkinApplier;
        /// <summary>
        /// Cache for Get, keyed by the full prefab name, so a name asked for twice gives the same
        /// prefab.
        /// </summary>
        private static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        /// <summary>
        /// Three skins: "default" owned by default and free, "red" for 5 coins, "blue" for 20.
        /// </summary>
        public static SkinDatabase Skins => skins ??= MakeSkins();

        public static SkinShopItemUI SkinItem => skinItem ??= MakeSkinItem();

        /// <summary>
        /// Block and spike tiles are both blank Tile instances; only their separate identities tell
        /// them apart.
        /// </summary>
        public static Tile BlockTile => blockTile ??= ScriptableObject.CreateInstance<Tile>();

        public static Tile SpikeTile => spikeTile ??= ScriptableObject.CreateInstance<Tile>();

        public static CannonProjectile2D Projectile => projectile ??= MakeProjectile();

        public static NetworkCannonProjectile2D NetworkProjectile => networkProjectile ??= MakeNetworkProjectile();

        /// <summary>
        /// The network player: movement, respawn, camera target, and its skin through
        /// UniversalSkinApplier with NetworkPlayerSkinSync.
        /// </summary>
        public static GameObject NetworkPlayer => networkPlayer ??= MakeNetworkPlayer(false);

        /// <summary>
        /// A variant of the network player that carries NetworkPlayerSkinApplier in place of
        /// UniversalSkinApplier and NetworkPlayerSkinSync.
        /// </summary>
        public static GameObject NetworkPlayerWithSkinApplier => networkPlayerWithSkinApplier ??= MakeNetworkPlayer(true);

        /// <summary>
        /// A named prefab: "Editor" + a placed kind for the level editor's markers, "Single" or
        /// "Network" + Coin, Enemy, Cannon, Checkpoint or Finish for the custom levels.
        /// </summary>
        public static GameObject Get(string name)
        {
            if (!prefabs.TryGetValue(name, out GameObject prefab))
            {
                // Names starting with "Editor" give a bare named prefab with no components, so
                // "EditorCoin" is only an empty object called EditorCoin. Every other name is
                // built by MakeLevelPrefab, so "NetworkCoin" gets a trigger box, a NetworkObject
                // and a NetworkCoinPickup.
                prefab = name.StartsWith("Editor") ? Prefab(name) : MakeLevelPrefab(name);
                // The prefab is stored before returning, so later calls skip building it again.
                prefabs[name] = prefab;
            }

            return prefab;
        }

        /// <summary>
        /// The entries are added in the order default, red, blue, so the database list keeps that
        /// order.
        /// </summary>
        private static SkinDatabase MakeSkins()
        {
            SkinDatabase database = ScriptableObject.CreateInstance<SkinDatabase>();
            database.skins.Add(Skin("default", "Domyślny", 0, true));
            database.skins.Add(Skin("red", "Czerwony", 5, false));
            database.skins.Add(Skin("blue", "Niebieski", 20, false));
            return database;
        }

        /// <summary>
        /// Each entry gets an empty Sprite as its icon and a bare prefab named "Skin_" plus the id,
        /// for example "Skin_red".
        /// </summary>
        private static SkinEntry Skin(string id, string skinName, int price, bool ownedByDefault)
        {
            return new SkinEntry
            {
                skinId = id,
                skinName = skinName,
                price = price,
                ownedByDefault = ownedByDefault,
                icon = new Sprite(),
                skinPrefab = Prefab("Skin_" + id)
            };
        }

        /// <summary>
        /// Every field of the item points at one of its own children. The Button child holds both
        /// the Button component and, under it, the Label text.
        /// </summary>
        private static SkinShopItemUI MakeSkinItem()
        {
            GameObject item = Prefab("SkinItem");
            GameObject button = Obj("Button", 0f, 0f, item.transform);

            // The private fields are set by name through SceneBuilder.Set, which throws
            // MissingFieldException if a name is not found on SkinShopItemUI or its base types.
            return Add<SkinShopItemUI>(item,
                "skinIconImage", Add<Image>(Obj("Icon", 0f, 0f, item.transform)),
                "priceText", Text(item.transform, "Price"),
                "actionButton", Add<Button>(button),
                "actionButtonText", Text(button.transform, "Label"),
                "selectedMark", Obj("Selected", 0f, 0f, item.transform));
        }

        /// <summary>
        /// A 0.3 by 0.3 trigger whose obstacle mask is GroundMask, that is 1 &lt;&lt; 6 = 64, so
        /// only objects on layer 6 count as obstacles.
        /// </summary>
        private static CannonProjectile2D MakeProjectile()
        {
            GameObject shot = Prefab("CannonProjectile");
            Box(shot, 0.3f, 0.3f, true);
            return Add<CannonProjectile2D>(shot, "obstacleLayers", GroundMask);
        }

        /// <summary>
        /// Same shape and obstacle mask as the single-player projectile, on a prefab of its own
        /// name.
        /// </summary>
        private static NetworkCannonProjectile2D MakeNetworkProjectile()
        {
            GameObject shot = Prefab("NetworkCannonProjectile");
            Box(shot, 0.3f, 0.3f, true);
            return Add<NetworkCannonProjectile2D>(shot, "obstacleLayers", GroundMask);
        }

        /// <summary>
        /// Both variants share the body, the ground probe, respawn and camera target. Only the skin
        /// components differ, and the parameter picks them.
        /// </summary>
        private static GameObject MakeNetworkPlayer(bool withSkinApplier)
        {
            GameObject player = Prefab(withSkinApplier ? "NetworkPlayerSkinApplierVariant" : "NetworkPlayer");
            Transform skinParent = Obj("Skin", 0f, 0f, player.transform).transform;
            // A solid 0.8 by 1 box centred on the player.
            Box(player, 0.8f, 1f, false);
            // The ground probe sits at local y -0.5, which is the bottom edge of the 1-unit-high
            // box.
            Add<NetworkPlayerMovement2D>(player,
                "groundCheck", Obj("GroundCheck", 0f, -0.5f, player.transform).transform,
                "groundLayer", GroundMask);
            Add<NetworkPlayerRespawn>(player);
            Add<NetworkLocalCameraTarget>(player);

            // The variant returns here, so it never carries UniversalSkinApplier or
            // NetworkPlayerSkinSync.
            if (withSkinApplier)
            {
                Add<NetworkPlayerSkinApplier>(player, "skinDatabase", Skins, "skinParent", skinParent);
                return player;
            }

            Add<UniversalSkinApplier>(player, "skinDatabase", Skins, "skinParent", skinParent);
            Add<NetworkPlayerSkinSync>(player);
            return player;
        }

        /// <summary>
        /// The name is split into a mode prefix and a kind, and the kind picks the collider and
        /// component.
        /// </summary>
        private static GameObject MakeLevelPrefab(string name)
        {
            GameObject prefab = Prefab(name);
            bool network = name.StartsWith("Network");
            // "NetworkCannon" gives network true and kind "Cannon". Any name not starting with
            // "Network" is cut by "Single".Length, that is 6 characters, so "SingleCoin" gives
            // "Coin". A name shorter than 6 characters makes Substring throw
            // ArgumentOutOfRangeException.
            string kind = name.Substring(network ? "Network".Length : "Single".Length);

            // The NetworkObject is added before the kind's components, so network prefabs always
            // carry one, even for an unknown kind.
            if (network)
                Add<NetworkObject>(prefab);

            // A kind that matches no case leaves the prefab bare, apart from any NetworkObject,
            // and Get still caches it.
            switch (kind)
            {
                case "Coin":
                    Box(prefab, 0.5f, 0.5f, true);

                    if (network)
                        Add<NetworkCoinPickup>(prefab);
                    else
                        Add<CustomSingleCoinPickup>(prefab);
                    break;

                case "Enemy":
                    // A solid 1 by 1 body. Patrol adds the wall and ground probes; unlike the
                    // scene enemies, no Rigidbody2D is added here.
                    Box(prefab, 1f, 1f, false);

                    if (network)
                        Patrol<NetworkEnemyPatrol2D>(prefab);
                    else
                        Patrol<CustomSingleEnemyPatrol2D>(prefab);
                    break;

                case "Cannon":
                    Box(prefab, 1f, 1f, false);

                    // Each cannon gets the projectile of its own mode, so network cannons fire
                    // NetworkProjectile.
                    if (network)
                        Add<NetworkCannon2D>(prefab, "projectilePrefab", NetworkProjectile);
                    else
                        Add<Cannon2D>(prefab, "projectilePrefab", Projectile);
                    break;

                case "Checkpoint":
                    // Checkpoints and finishes are 1 by 2 triggers. Unlike the scene checkpoint,
                    // this prefab gets no Inactive or Active visual children.
                    Box(prefab, 1f, 2f, true);

                    if (network)
                        Add<NetworkCheckpoint>(prefab);
                    else
                        Add<SinglePlayerCheckpoint>(prefab);
                    break;

                case "Finish":
                    Box(prefab, 1f, 2f, true);

                    if (network)
                        Add<NetworkFinishArea>(prefab);
                    else
                        Add<CustomSingleFinishArea>(prefab);
                    break;
            }

            return prefab;
        }
    }
}
