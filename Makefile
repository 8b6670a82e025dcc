EXAMPLE = example/bin/Debug/net48/Example.exe

.PHONY: build test run

build:
	dotnet build example

test: build
	MONO_REGISTRY_PATH=$$(mktemp -d) xvfb-run -a dotnet test tests

run: build
	mono $(EXAMPLE) $(TNO)
