#!/bin/sh
# Starts the sample program against the stand-ins of this folder: builds the stub library into bin/,
# runs gateway.py with nodes.txt on 127.0.0.1:5495 and as COM3, and stops it when the program ends.
set -e
cd "$(dirname "$0")"
mkdir -p bin
cc -shared -fPIC -o bin/LELanioSG_LIB.dll.so LELanioSG_LIB.c
python3 gateway.py nodes.txt --com /tmp/LELanioSG-COM3 &
gateway=$!
trap 'kill $gateway' EXIT
trap exit INT TERM
LD_LIBRARY_PATH="$PWD/bin" LELANIOSG_COM_PATH=/tmp/LELanioSG-COM%d dotnet run --project ../src/LELanioSG_LIB_sampleCsharp
