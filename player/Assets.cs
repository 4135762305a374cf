// The project's assets, as Unity shares them between scenes: the Guns, Sections, Rooms and Maps settings
// (values from the data files in src/Data) and the prefabs they point to, built with only what the
// scripts read. Missing art is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// Shared keeps one settings asset per exact type and builds it on first request: it creates
    /// the instance, then for Guns, Sections, Rooms and Maps fills it from the data folder and
    /// builds the prefabs it points to. Clear drops the cache, so the next request builds and loads
    /// a fresh instance.
    /// </summary>
    public static class Assets
    {
        static readonly Dictionary<Type, ScriptableObject> shared = new Dictionary<Type, ScriptableObject>();

        /// <summary>
        /// Resolved against the executable's base directory, not the working directory or the
        /// folder given to Host.Boot.
        /// </summary>
        public static string DataDir { get { return Path.Combine(AppContext.BaseDirectory, "Data"); } }

        public static ScriptableObject Shared(Type type)
        {
            ScriptableObject asset;
            // A cached asset that compares equal to null, as a destroyed Unity object does, is
            // rebuilt like a missing one.
            if (!shared.TryGetValue(type, out asset) || asset == null)
            {
                asset = ScriptableObject.CreateInstance(type);
                asset.name = type.Name;
                // The instance is cached before its Load runs. Load builds prefabs through
                // Fill.Tree, and Fill.Blank asks Shared for settings-typed fields, so a nested
                // request for the same type gets this instance instead of starting another load.
                shared[type] = asset;
                // Any other ScriptableObject type comes back with only its default field values.
                if (asset is Guns guns) Load(guns);
                else if (asset is Sections sections) Load(sections);
                else if (asset is Rooms rooms) Load(rooms);
                else if (asset is Maps maps) Load(maps);
            }
            return asset;
        }

        public static T Shared<T>() where T : ScriptableObject { return (T)Shared(typeof(T)); }

        public static void Clear() { shared.Clear(); }

        /// <summary>
        /// The rect covers the whole size×size texture and the pivot is its centre; for example,
        /// BlankSprite("Exit", 100) gives a 100×100 sprite pivoted at (50, 50).
        /// </summary>
        public static Sprite BlankSprite(string name, int size = 4)
        {
            Sprite s = Sprite.Create(new Texture2D(size, size), new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
            s.name = name;
            return s;
        }

        /// <summary>
        /// File.ReadAllText throws when the file is absent, so a missing settings file fails the
        /// Shared call that loads it.
        /// </summary>
        static string Text(string file) { return File.ReadAllText(Path.Combine(DataDir, file)); }

        static TextAsset[] TextAssets(string folder, string pattern)
        {
            // Ordinal order makes the result independent of how the file system lists files, but
            // it is not numeric: "10.json" sorts before "2.json". Maps.Lvls keeps this order, and
            // the Start scene numbers its levels by index. Each asset is named after its file
            // without the extension.
            return Directory.GetFiles(Path.Combine(DataDir, folder), pattern).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => new TextAsset(File.ReadAllText(f)) { name = Path.GetFileNameWithoutExtension(f) }).ToArray();
        }

        // A prefab: a root object kept out of the scenes; its game scripts get their fields filled.
        static GameObject Prefab(string name, int layer, params Type[] components)
        {
            var go = new GameObject(name, components);
            go.layer = layer;
            // Null serialized fields are filled before the prefab is made, so clones of it already
            // carry the placeholders.
            Fill.Tree(go);
            return EngineLoop.MakePrefab(go);
        }

        static T Pickup<T>(string name, int layer) where T : Component
        {
            // The collider is a trigger, so contacts arrive as OnTriggerEnter, which is the
            // message Commands.Trigger sends. The prefab's T component is returned rather than its
            // GameObject.
            var go = new GameObject(name, typeof(T), typeof(BoxCollider));
            go.layer = layer;
            go.GetComponent<BoxCollider>().isTrigger = true;
            Fill.Tree(go);
            return EngineLoop.MakePrefab(go).GetComponent<T>();
        }

        static void Load(Guns guns)
        {
            // FromJsonOverwrite sets only the fields present in the JSON, and the rest keep their
            // values. Each gun entry read here then gets its own prefab, bolid prefab and shadow
            // texture, named after the entry.
            JsonUtility.FromJsonOverwrite(Text("Guns.json"), guns);
            foreach (GunSettings s in guns.guns)
            {
                s.gun = GunPrefab(s);
                s.bolid = Prefab("Bolid_" + s.name, 0);
                s.shadow = new Texture2D(4, 4) { name = "Shadow_" + s.name };
            }
        }

        // The gun: a body kinematic until its first shot, the muzzle gunPoint_2 at local +x and gunPoint_1
        // behind it, so a shot pushes towards gunPoint_1.
        static Gun GunPrefab(GunSettings s)
        {
            var go = new GameObject(s.name, typeof(Rigidbody), typeof(BoxCollider), typeof(Animator));
            Gun gun = go.AddComponent<Gun>();
            // These references are set before Fill.Tree runs, and Fill only replaces nulls, so it
            // leaves them as they are.
            gun.rb = go.GetComponent<Rigidbody>();
            gun.rb.isKinematic = true;
            gun.colliders = new[] { go.GetComponent<BoxCollider>() };
            gun.anim = go.GetComponent<Animator>();
            gun.gunPoint_1 = Fill.Child(go, "gunPoint_1").transform;
            gun.gunPoint_1.localPosition = new Vector3(-0.5f, 0, 0);
            gun.gunPoint_2 = Fill.Child(go, "gunPoint_2").transform;
            gun.gunPoint_2.localPosition = new Vector3(0.5f, 0, 0);
            // The comparison is exact and case-sensitive: only an entry named "Shotgun" fires 5
            // bolids spread over 40; every other gun fires 1 with no spread.
            gun.bolidsCount = s.name == "Shotgun" ? 5 : 1;
            gun.bolidsAngle = s.name == "Shotgun" ? 40 : 0;
            Fill.Tree(go);
            return EngineLoop.MakePrefab(go).GetComponent<Gun>();
        }

        static void Load(Sections sections)
        {
            JsonUtility.FromJsonOverwrite(Text("Sections.json"), sections);
            sections.walls = new[] { Prefab("Wall_1", 0), Prefab("Wall_2", 0) };
            sections.fronts.prefabs = new[] { Prefab("Front_1", 0), Prefab("Front_2", 0) };
            // The number after the first underscore groups the files: "Section_2_b" falls in group
            // 2. Groups are ordered by that number with gaps closed, so groups 1 and 3 become
            // indices 0 and 1. Within a group, files keep the ordinal order from TextAssets. A
            // name such as "Section_x" makes int.Parse throw.
            sections.AllSections = TextAssets("Sections", "Section_*.json")
                .GroupBy(t => int.Parse(t.name.Split('_')[1])).OrderBy(g => g.Key)
                .Select(g => new SectionsSettings { sectionsType = g.ToArray() }).ToArray();
        }

        static void Load(Rooms rooms)
        {
            JsonUtility.FromJsonOverwrite(Text("Rooms.json"), rooms);
            // These two fields are set through Set, which also reaches non-public fields. There
            // are two materials with shadows and one without, all on the Toon shader.
            Set(rooms, "materialsWithShadow", new[] { new Material(Shader.Find("Toon")) { name = "Walls" }, new Material(Shader.Find("Toon")) { name = "Objects" } });
            Set(rooms, "materialsWithoutShadow", new[] { new Material(Shader.Find("Toon")) { name = "Fronts" } });
        }

        static void Load(Maps maps)
        {
            // Unlike the other three settings assets, Maps reads no JSON of its own; Lvls takes
            // every .json file in Levels.
            maps.Lvls = TextAssets("Levels", "*.json");
            // The exit is built by hand, because its SpriteRenderer needs a sprite. It carries no
            // game script, so it is not passed to Fill.Tree.
            var exit = new GameObject("Exit", typeof(SpriteRenderer), typeof(BoxCollider));
            exit.layer = Layers.Exit;
            exit.GetComponent<BoxCollider>().isTrigger = true;
            exit.GetComponent<SpriteRenderer>().sprite = BlankSprite("Exit", 100);
            maps.exit = EngineLoop.MakePrefab(exit).GetComponent<SpriteRenderer>();
            maps.coin = Pickup<Coin>("Coin", Layers.Coins);
            maps.bullet = Pickup<Bullet>("BulletBox", Layers.Bullets);
            maps.star = Pickup<Star>("Star", Layers.Star);
            maps.jumper = Pickup<Jumper>("Jumper", Layers.Jumper);
            maps.balk = Pickup<Balk>("Balk", Layers.Block);
            // The flipper has a kinematic body and no collider, so it is built apart from Pickup.
            var fliper = new GameObject("Flipper", typeof(Rigidbody));
            fliper.GetComponent<Rigidbody>().isKinematic = true;
            fliper.AddComponent<Flipper>();
            Fill.Tree(fliper);
            maps.fliper = EngineLoop.MakePrefab(fliper).GetComponent<Flipper>();
            maps.mover_2 = Pickup<Mover>("Mover_2", Layers.Blocks);
            maps.mover_3 = Pickup<Mover>("Mover_3", Layers.Blocks);
            maps.mover_4 = Pickup<Mover>("Mover_4", Layers.Blocks);
            maps.rotator_2 = Pickup<Rotator>("Rotator_2", Layers.Blocks);
            maps.rotator_3 = Pickup<Rotator>("Rotator_3", Layers.Blocks);
            maps.rotator_4 = Pickup<Rotator>("Rotator_4", Layers.Blocks);
            maps.rotator_5 = Pickup<Rotator>("Rotator_5", Layers.Blocks);
            maps.rotator_6 = Pickup<Rotator>("Rotator_6", Layers.Blocks);
            maps.rotator2_2 = Pickup<Rotator>("Rotator2_2", Layers.Blocks);
            maps.rotator2_3 = Pickup<Rotator>("Rotator2_3", Layers.Blocks);
            maps.rotator2_4 = Pickup<Rotator>("Rotator2_4", Layers.Blocks);
            maps.rotator2_5 = Pickup<Rotator>("Rotator2_5", Layers.Blocks);
            maps.rotator2_6 = Pickup<Rotator>("Rotator2_6", Layers.Blocks);
        }

        /// <summary>
        /// The field is looked up on the runtime type. Public fields are found there even when
        /// inherited, but a private field declared only on a base class is not. A name that is not
        /// found leaves GetField returning null, so SetValue then throws NullReferenceException.
        /// </summary>
        public static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
                .SetValue(target, value);
        }

        // The Game scene's stone: a body that falls once GameController makes it non-kinematic.
        public static GameObject Stone()
        {
            var go = new GameObject("Stone", typeof(Rigidbody), typeof(SphereCollider));
            go.GetComponent<Rigidbody>().isKinematic = true;
            return EngineLoop.MakePrefab(go);
        }
    }
}
