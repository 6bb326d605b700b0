/*
 * Represents one interface under a system, holding its ID, parent system, device list and feature
 * map next to native pointers. The constructor stores the native object it is given.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;


namespace EvvoVik
{
    public unsafe class CInterface
    {
        internal CInterface(String id, CSystem parentSystem, NativeObject* systemBase)
        {
            this.id = id;
            system = parentSystem;
            // nativeHandle and FeatureMap start out null; Devices starts as an empty list.
            nativeHandle = null;
            Devices = new List<CDevice>();
            nativeInterface = systemBase;
        }


        [Obfuscation]
        public String GetID()
        {
            return id;
        }

        [Obfuscation]
        public List<CDevice> Devices { get; private set; }
        [Obfuscation]
        public CFeatureMap FeatureMap { get; private set; }


        internal String id;
        internal void* nativeHandle;
        internal NativeObject* nativeInterface;
        internal CSystem system;
    }
}
