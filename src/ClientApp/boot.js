// Entry module of the signup page's client script, bundled by webpack into /dist/main.js.
