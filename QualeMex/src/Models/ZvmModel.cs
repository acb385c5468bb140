/*
 * Holds one appliance's address, name, alias, id and connection status as bindable properties that
 * raise PropertyChanged only when a value really changes. Identity rests on the id alone: both
 * Equals overloads and GetHashCode use ZvmId, so copies with different names but the same id count
 * as one appliance.
 */
using MineFen.DTO;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace QualeMex.Models
{
    public class ZvmModel : IEquatable<ZvmModel>, INotifyPropertyChanged
    {
        private string connectionStatus;
        private string ip;
        private string zvmName;
        private string alias;
        private Guid zvmId;

        public string ConnectionStatus { 
            get => connectionStatus;
            set
            {
                SetPropertyAndNotify(ref connectionStatus, ref value);
            }
        }
        public string Ip 
        { 
            get => ip;
            set 
            {
                SetPropertyAndNotify(ref ip, ref value);
            }
        }
        public string ZvmName 
        { 
            get => zvmName;
            set 
            {
                SetPropertyAndNotify(ref zvmName, ref value);
            }
        }
        public string Alias 
        {
            get => alias;
            set 
            {
                SetPropertyAndNotify(ref alias, ref value);
            }
        }
        public Guid ZvmId 
        {
            get => zvmId;
            set 
            {
                SetPropertyAndNotify(ref zvmId, ref value);
            }
        }

        /// <summary>
        /// Whitespace-only or null Alias falls back to the name, e.g. Alias " " with ZvmName
        /// "zvm-a" gives "zvm-a". Converting a null model throws, since its members are read
        /// directly.
        /// </summary>
        public static implicit operator ZvmInfo(ZvmModel zvmModel) => new(string.IsNullOrWhiteSpace(zvmModel.Alias) ? zvmModel.ZvmName : zvmModel.Alias,
                                                                           zvmModel.ZvmId,
                                                                           zvmModel.Ip);

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling setter's name, so the Ip setter raises "Ip". Equal
        /// values return early, so bound views see no event.
        /// </summary>
        private void SetPropertyAndNotify<T>(ref T oldValue, ref T newValue, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(oldValue, newValue))
            {
                return;
            }
            oldValue = newValue;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Alias and ConnectionStatus are left out of this text.
        /// </summary>
        public override string ToString()
        {
            return $"ZvmName: {ZvmName}, ZvmId: {ZvmId}, ZvmIp: {Ip}";
        }

        public override bool Equals(object? obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // An exact type match is required, so an instance of a derived type never equals a
            // base instance here, even with the same id.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return IsEqual((ZvmModel)obj);
        }

        public bool Equals(ZvmModel? other) //This will be expected by the interface for type safety and cleanliness
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return IsEqual(other);

        }

        private bool IsEqual(ZvmModel other)
        {
            return ZvmId.Equals(other.ZvmId);
        }

        /// <summary>
        /// ZvmId has a public setter, so changing it while the instance is a set member or
        /// dictionary key leaves it in the wrong bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return ZvmId.GetHashCode();
        }
    }
}
