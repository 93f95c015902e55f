// Stand-in for FiveM's CitizenFX.Core Entity, Ped, Vehicle, Prop, Blip and Model (client and server builds): only the members this project calls.
using System;
using System.Threading.Tasks;
using CitizenFX.Core.StandIn;

namespace CitizenFX.Core
{
    public abstract class Entity : IEquatable<Entity>
    {
        protected Entity(int handle)
        {
            Handle = handle;
        }

        public int Handle { get; }

        /// <summary>The entity's own state bag (kept on this machine).</summary>
        public StateBag State => new StateBag($"entity:{Handle}");

        public static bool Exists(Entity entity) => !(entity is null) && entity.Exists();

        public bool Equals(Entity other) => !(other is null) && other.Handle == Handle;

        public override bool Equals(object obj) => obj is Entity other && Equals(other);

        public override int GetHashCode() => Handle;

        public static bool operator ==(Entity left, Entity right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(Entity left, Entity right) => !(left == right);

#if CLIENT
        internal EntityData Data => Machine.Current.Entities.TryGetValue(Handle, out var data) ? data : null;

        private EntityData Existing => Data ?? throw new InvalidOperationException($"entity {Handle} does not exist");

        public bool Exists() => Data != null;

        /// <summary>Where it is; moving the local player's ped is a teleport the player sees.</summary>
        public Vector3 Position
        {
            get => Data?.AttachedTo > 0 && Machine.Current.Entities.TryGetValue(Data.AttachedTo, out var parent) ? parent.Position : Data?.Position ?? Vector3.Zero;
            set
            {
                if (Handle == Machine.Current.Local.PedHandle)
                {
                    Machine.Current.Teleport(value);
                }
                else
                {
                    Existing.Position = value;
                }
            }
        }

        public float Heading
        {
            get => Data?.Heading ?? 0f;
            set
            {
                Existing.Heading = value;
                if (Handle == Machine.Current.Local.PedHandle)
                {
                    Machine.Current.ReportLocalPed();
                }
            }
        }

        public Model Model => new Model(Data?.ModelName, Data?.ModelHash ?? 0);

        public bool IsInvincible
        {
            get => Data?.IsInvincible ?? false;
            set => Existing.IsInvincible = value;
        }

        public bool IsCollisionEnabled
        {
            get => Data?.IsCollisionEnabled ?? false;
            set => Existing.IsCollisionEnabled = value;
        }

        public bool HasGravity
        {
            get => Data?.HasGravity ?? false;
            set => Existing.HasGravity = value;
        }

        /// <summary>Removes the entity from the world.</summary>
        public virtual void Delete()
        {
            var data = Data;
            if (data != null)
            {
                Machine.Current.Entities.Remove(Handle);
                if (data.Kind == "prop")
                {
                    Machine.Current.Print($"prop remove {Handle}");
                }
            }
        }
#endif

#if SERVER
        internal ServerPlayerData Owner { get; set; }

        public bool Exists() => Owner != null && Machine.Current.ServerPlayers.ContainsKey(Owner.Id);

        /// <summary>A player ped's position as the host shares it; setting it moves that player (a teleport on their client).</summary>
        public Vector3 Position
        {
            get => Owner?.Position ?? Vector3.Zero;
            set
            {
                if (Owner != null)
                {
                    Machine.Current.Send(new Newtonsoft.Json.Linq.JObject { ["op"] = "setPos", ["id"] = Owner.Id, ["x"] = value.X, ["y"] = value.Y, ["z"] = value.Z });
                }
            }
        }

        public float Heading => Owner?.Heading ?? 0f;
#endif
    }

    public sealed class Ped : Entity
    {
#if CLIENT
        public Ped(int handle) : base(handle)
        {
        }

        /// <summary>The vehicle the ped sits in, or null.</summary>
        public Vehicle CurrentVehicle => Data != null && Data.VehicleHandle != 0 ? new Vehicle(Data.VehicleHandle) : null;

        public bool IsInVehicle() => CurrentVehicle != null;

        public bool IsInVehicle(Vehicle vehicle) => vehicle != null && CurrentVehicle == vehicle;

        public bool IsSittingInVehicle() => IsInVehicle();

        public bool IsOnFoot => Exists() && !IsInVehicle();

        public bool IsDead => false;

        public bool IsRagdoll => Data != null && Data.RagdollUntil > Machine.Current.GameTime;

        public bool IsFalling => false;

        public Tasks Task => new Tasks(this);
#endif

#if SERVER
        internal Ped(int handle, ServerPlayerData owner) : base(handle)
        {
            Owner = owner;
        }
#endif
    }

#if CLIENT
    public sealed class Vehicle : Entity
    {
        public Vehicle(int handle) : base(handle)
        {
        }

        public VehicleModCollection Mods => new VehicleModCollection(this);

        /// <summary>The model's display name (upper case, as GET_DISPLAY_NAME_FROM_VEHICLE_MODEL gives it).</summary>
        public string DisplayName => (Data?.ModelName ?? "CARNOTFOUND").ToUpperInvariant();

        /// <summary>The model's name as the game shows it to a player.</summary>
        public string LocalizedName
        {
            get
            {
                var name = Data?.ModelName ?? "";
                return name.Length == 0 ? "NULL" : char.ToUpperInvariant(name[0]) + name.Substring(1).ToLowerInvariant();
            }
        }

        public VehicleClass ClassType => Data?.Class ?? VehicleClass.Compacts;
    }

    public sealed class VehicleModCollection
    {
        private readonly Vehicle _vehicle;

        internal VehicleModCollection(Vehicle vehicle)
        {
            _vehicle = vehicle;
        }

        public string LicensePlate
        {
            get => _vehicle.Data?.Plate ?? "";
            set
            {
                if (_vehicle.Data != null)
                {
                    _vehicle.Data.Plate = value;
                }
            }
        }

        public VehicleColor PrimaryColor
        {
            get => _vehicle.Data?.Colour ?? VehicleColor.MetallicBlack;
            set
            {
                if (_vehicle.Data != null)
                {
                    _vehicle.Data.Colour = value;
                }
            }
        }
    }

    public sealed class Prop : Entity
    {
        public Prop(int handle) : base(handle)
        {
        }
    }

    /// <summary>A ped's tasks; animations are printed as the player would see them played.</summary>
    public sealed class Tasks
    {
        private readonly Ped _ped;

        internal Tasks(Ped ped)
        {
            _ped = ped;
        }

        /// <summary>Loads the dictionary (one frame) and plays the animation on the ped.</summary>
        public async Task PlayAnimation(string animDict, string animName, float blendInSpeed, float blendOutSpeed, int duration, AnimationFlags flags, float playbackRate)
        {
            await BaseScript.Delay(0);
            if (_ped.Exists())
            {
                Machine.Current.Print($"anim {animDict} {animName}");
            }
        }
    }

    public sealed class Blip : IEquatable<Blip>
    {
        public Blip(int handle)
        {
            Handle = handle;
        }

        public int Handle { get; }

        private BlipData Data => Machine.Current.Blips.TryGetValue(Handle, out var data) ? data : null;

        private void Change(Action<BlipData> change)
        {
            var data = Data;
            if (data != null)
            {
                change(data);
                data.Changed = true;
            }
        }

        public Vector3 Position
        {
            get => Data?.Position ?? Vector3.Zero;
            set => Change(d => d.Position = value);
        }

        public BlipSprite Sprite
        {
            get => (BlipSprite)(Data?.Sprite ?? 0);
            set => Change(d => d.Sprite = (int)value);
        }

        public BlipColor Color
        {
            get => (BlipColor)(Data?.Color ?? 0);
            set => Change(d => d.Color = (int)value);
        }

        public float Scale
        {
            get => Data?.Scale ?? 0f;
            set => Change(d => d.Scale = value);
        }

        public bool IsShortRange
        {
            get => Data?.IsShortRange ?? false;
            set => Change(d => d.IsShortRange = value);
        }

        public string Name
        {
            get => Data?.Name ?? "";
            set => Change(d => d.Name = value ?? "");
        }

        public bool Exists() => Data != null;

        public void Delete()
        {
            var data = Data;
            if (data != null)
            {
                Machine.Current.Blips.Remove(Handle);
                if (data.Shown)
                {
                    Machine.Current.Print($"blip remove {Handle}");
                }
            }
        }

        public bool Equals(Blip other) => !(other is null) && other.Handle == Handle;

        public override bool Equals(object obj) => obj is Blip other && Equals(other);

        public override int GetHashCode() => Handle;
    }
#endif

    /// <summary>A model by name (hash = GTA's joaat of the name) or by hash.</summary>
    public struct Model : IEquatable<Model>
    {
        public Model(string name) : this(name, Joaat.Hash(name))
        {
        }

        public Model(int hash) : this(null, unchecked((uint)hash))
        {
        }

        internal Model(string name, uint hash)
        {
            Name = name;
            Hash = unchecked((int)hash);
        }

        internal string Name { get; }

        public int Hash { get; }

        public bool IsValid => Hash != 0;

        public static implicit operator Model(string name) => new Model(name);

        public static implicit operator Model(int hash) => new Model(hash);

        public bool Equals(Model other) => other.Hash == Hash;

        public override bool Equals(object obj) => obj is Model other && Equals(other);

        public override int GetHashCode() => Hash;

        public static bool operator ==(Model left, Model right) => left.Equals(right);

        public static bool operator !=(Model left, Model right) => !left.Equals(right);

        public override string ToString() => Name ?? Hash.ToString();
    }
}
