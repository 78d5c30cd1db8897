#!/bin/sh
# Obj2DrcAPI.Convert starts draco_encoder.exe beside Obj2Drc.dll; here it is Debian's draco_encoder (package draco).
exec draco_encoder "$@"
